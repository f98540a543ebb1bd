/*
 * Lowers the fever bar by ReduceHowMuchFever per copy and credits the change to the resolving
 * side.
 */
using System.Collections;
using System.Collections.Generic;

public partial class StickerEffect_RainCloud : StickerEffectResource, IResolvable
{
    private int ReduceHowMuchFever { get { return int.Parse(Data.Parameters[0]); } }


    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_DECREASE_FEVER", quantity * ReduceHowMuchFever);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "fever", "fever mult" };
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // The amount is negated, e.g. quantity 2 and parameter 5 pass -10.
        yield return game.FeverBar.AddFever(-quantity * ReduceHowMuchFever, isPlayer ? FeverBar.FeverSource.Player : FeverBar.FeverSource.Opponent);
    }
}
