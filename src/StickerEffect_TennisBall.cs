/*
 * When played, adds one TennisBall counter per copy to the owner's area. Its sub-description
 * describes a single Global TennisBall counter.
 */
using Godot;
using System.Collections;
using System.Collections.Generic;

public class StickerEffect_TennisBall : StickerEffectResource, IResolvable
{
    public override string GetDescription(int quantity)
    {

        return Utu.Tr("STICKER_TENNISBALL", quantity);
    }

    public override string GetCardSubDescription(int quantity)
    {
        TennisBallCounter counter = new TennisBallCounter(Counter.Area.Global);
        return counter.GetDescription(1);
    }

    public override string[] GetKeywords(int quantity)
	{
		return new string[] {"on remove", "counters"};
    }
	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
        // The counter goes to the owner's side, which is chosen from isPlayer.
        var area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
        yield return game.AddCounters(new TennisBallCounter(area), quantity, source, true);
    }
}
