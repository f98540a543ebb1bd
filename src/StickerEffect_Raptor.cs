/*
 * Moves candy from the opposing candy bar to the resolving side, StealHowManyCandy per copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public partial class StickerEffect_Raptor : StickerEffectResource, IResolvable
{
    protected int StealHowManyCandy { get { return int.Parse(Data.Parameters[0]); } }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_RAPTOR", quantity * StealHowManyCandy);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { };
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // Capped at what the opponent holds, e.g. 2 copies at 3 make 6, but an opponent with 4
        // gives 4, so the gain below equals the amount removed.
        int candyCount = Math.Min(quantity * StealHowManyCandy, isPlayer ? game.NpcCandyBar.CandyCount : game.PlayerCandyBar.CandyCount);
        // The removal from the opponent runs before the gain.
        yield return game.AddCandy(-candyCount, !isPlayer, true);
        yield return game.AddCandy(candyCount, isPlayer, true);
    }
}
