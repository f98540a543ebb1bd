/*
 * Turns the owner's stars into candy one for one, at most MaxCandy per copy of the sticker. The
 * stars are taken away before the candy is added, and the amount is capped by the stars the owner
 * holds, so an owner with no stars gains nothing.
 */
using Godot;
using System.Collections.Generic;


public class StickerEffect_BMX : StickerEffectResource, IResolvable
{
    protected int MaxCandy => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_GENERIC_CONVERT_UPTO", 1, TextIcon.Star(30), 1, TextIcon.Candy(30), MaxCandy * quantity);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "convert" };
    }

    public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var howManyStars = game.GetFav(isPlayer);
        // With MaxCandy 3 and two copies the cap is 6; an owner holding 4 stars converts 4.
        var candyCount = Mathf.Min(MaxCandy * quantity, howManyStars);
        yield return game.AddFav(-candyCount, isPlayer);
        yield return game.AddCandy(candyCount, isPlayer);
    }
}
