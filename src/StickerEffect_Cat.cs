/*
 * Places cat tokens on the other side's area, scaled by the number of sticker copies.
 */
using Godot;
using System;
using System.Collections.Generic;


public class StickerEffect_Cat : StickerEffectResource, IResolvable
{
    public int CounterHowManyCards => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_CAT", quantity * CounterHowManyCards);
    }

    public override string GetCardSubDescription(int quantity)
    {
        return CatCounter.GetCounterDescription(1, Counter.Area.Global);
    }

    public override string[] GetKeywords(int quantity)
    {
        return Array.Empty<string>();
    }
    public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // The area is the reverse of the caster's, so a player's cats go to the Opponent area.
        var area = isPlayer ? Counter.Area.Opponent : Counter.Area.Player;

        var source = GetSource(isPlayer);
        // Adds CounterHowManyCards tokens per copy, matching the description.
        yield return game.AddCounters<CatCounter>(new CatCounter(area), quantity * CounterHowManyCards, source);
    }
}
