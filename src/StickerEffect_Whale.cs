/*
 * Adds global fish equal to the number already in the global area, capped at the first parameter
 * times quantity.
 */
using Godot;
using System.Collections;

public partial class StickerEffect_Whale : StickerEffectResource, IResolvable
{
	protected int GainFishLimit => int.Parse(Data.Parameters[0]);

	public override string GetDescription(int quantity)
	{
        return Utu.Tr("STICKER_WHALE", GainFishLimit * quantity);
    }

	public override string[] GetKeywords(int quantity)
	{
		return new string[] { };
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		var tempoFish = game.GetCounterCountOfType<FishCounter>(Counter.AreaFlags.Global);
		// With 5 fish present, a limit of 2 and quantity 2, it adds 4. With no fish present, it
		// adds 0.
		var count = Mathf.Min(tempoFish, GainFishLimit * quantity);
        var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
        yield return game.AddCounters<FishCounter>(new FishCounter(Counter.Area.Global), count, source);
    }
}
