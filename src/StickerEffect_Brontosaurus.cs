/*
 * Lets the caster remove up to a set number of tokens from any area and gain one candy for each
 * token removed.
 */
using Godot;
using System.Collections.Generic;


public class StickerEffect_Brontosaurus : StickerEffectResource, IResolvable
{
    private int RemoveHowManyCounters => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_BRONTOSAURUS", 1, 1, RemoveHowManyCounters * quantity);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "convert", "counters" };
    }

    public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // The lower limit of 0 lets the caster remove nothing. The callback runs for each removed
        // counter and gives the candy to the caster.
        yield return game.SelectCountersToRemove(isPlayer, Counter.AreaFlags.All, 0, RemoveHowManyCounters * quantity,
         c => AddStarForEachResult(c, isPlayer, game), Utu.Tr("GAME_REMOVEUPTOXTOKENS_TITLE", RemoveHowManyCounters * quantity), null);
    }

    /// <summary>
    /// Despite its name, this adds one candy, not a star, for each counter removed.
    /// </summary>
    private System.Collections.IEnumerator AddStarForEachResult(CounterResource c, bool isPlayer, Game game)
    {
        yield return game.AddCandy(1, isPlayer);
    }
}
