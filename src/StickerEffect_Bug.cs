/*
 * Places bug tokens in the shared global area, one batch per copy of the sticker, and costs no
 * candy to play.
 */
using Godot;
using System;
using System.Collections.Generic;


public class StickerEffect_Bug : StickerEffectResource, IResolvable
{
    public override int CandyCost => 0;
    protected int GainHowManyBugs => int.Parse(Data.Parameters[0]);


    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_BUG", quantity * GainHowManyBugs);
    }

    public override string GetCardSubDescription(int quantity)
    {
        // The sub-label explains a single bug token, whatever the quantity.
        return BugCounter.GetCounterDescription(1, false);
    }

    public override string[] GetKeywords(int quantity)
    {
        return Array.Empty<string>();
    }

    public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var source = GetSource(isPlayer);
        // With GainHowManyBugs 2 and three copies, 6 bug tokens are added.
        yield return game.AddCounters<BugCounter>(new BugCounter(Counter.Area.Global), quantity * GainHowManyBugs, source);
    }
}
