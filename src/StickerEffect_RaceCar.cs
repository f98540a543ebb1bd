/*
 * Each time its card is drawn, grants the drawing side fav equal to FavAmountOnDraw times the
 * sticker quantity. It implements only the on-draw hook, not IResolvable.
 */
using System.Collections;
using System.Collections.Generic;


public partial class StickerEffect_RaceCar : StickerEffectResource, IOnDrawResolvable
{
    private int FavAmountOnDraw { get { return int.Parse(Data.Parameters[0]); } }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_RACECAR", quantity * FavAmountOnDraw);
    }


    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "on draw" };
    }

    public IEnumerator OnDraw_Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // e.g. parameter 2 with quantity 3 grants 6 fav.
        yield return game.AddFav(quantity * FavAmountOnDraw, isPlayer);
    }
}
