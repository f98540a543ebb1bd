/*
 * When played, gains two candy for each copy beyond the first. It then hands all the candy the
 * owner held before that gain to the other side. Before the candy moves, it adds two Marigold
 * counters per candy to the owner's area.
 */
using Godot;
using System.Collections;
using System.Collections.Generic;

public class StickerEffect_StrawHat : StickerEffectResource, IResolvable
{
    public int HowManyMarigoldPerCandy => 2;
    public int GainCandyPerExtra => 2;

	public override string GetDescription(int quantity)
	{
        if(quantity > 1)
        {
            return Utu.Tr("STICKER_STRAWHAT_PLURAL", GetGainHowMuchCandyTotal(quantity), HowManyMarigoldPerCandy);
        }
        else
        {
            return Utu.Tr("STICKER_STRAWHAT", HowManyMarigoldPerCandy);
        }
	}

	/// <summary>
	/// Only extra copies pay. Quantity 1 gives 0, and quantity 3 gives 2 × 2 = 4.
	/// </summary>
	private int GetGainHowMuchCandyTotal(int quantity)
	{
        return GainCandyPerExtra * (quantity - 1);
	}

	public override string GetCardSubDescription(int quantity)
	{
		// Describes a single Global-area Marigold counter.
		return new MarigoldCounter(Counter.Area.Global).GetDescription(1);
    }
	public override string[] GetKeywords(int quantity)
	{
		return new string[0];
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		var candyBar = isPlayer ? game.PlayerCandyBar : game.NpcCandyBar;

        // Read before the gain below, so candy gained here stays with the owner. With 5 candy and
        // quantity 2, the owner gains 2, gets 10 Marigold counters, and gives 5 away, keeping 2.
        int candyCount = candyBar.CandyCount;
        var area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;

		int gainCandyTotal = GetGainHowMuchCandyTotal(quantity);
		if (gainCandyTotal > 0)
		{
			yield return game.AddCandy(gainCandyTotal, isPlayer, true);
		}

		var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
		// Marigold counters are added for each candy that is about to leave.
		yield return game.AddCounters(new MarigoldCounter(area), candyCount * HowManyMarigoldPerCandy, source, true);
		yield return game.AddCandy(-candyCount, isPlayer, true);
		yield return game.AddCandy(candyCount, !isPlayer, true);
    }
}
