/*
 * Adds bug counters, scaled by sticker quantity, when the sticker resolves.
 */
using System.Collections;
using System.Collections.Generic;
using Godot;

/// <summary>
/// Ant Nest: Get 2 bugs at the end of the turn.
/// </summary>
public class StickerEffect_AntNest : StickerEffectResource, IResolvable
{
    protected int GainHowManyBugs => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_BUG", quantity * GainHowManyBugs);
    }

    public override string GetCardSubDescription(int quantity)
    {
        return BugCounter.GetCounterDescription(1, false);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { };
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var source = GetSource(isPlayer);
        // Bugs always go to the Global area whichever side resolves; isPlayer only chooses the
        // source passed along. For example, quantity 2 with 2 bugs per sticker adds 4.
        yield return game.AddCounters(new BugCounter(Counter.Area.Global), quantity*GainHowManyBugs, source, true);
    }
}
