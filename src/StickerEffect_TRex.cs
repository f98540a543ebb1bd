/*
 * When played, the owner gains the first data parameter × quantity stars. Its description uses the
 * STICKER_GALAXY string.
 */
using Godot;
using System.Collections;
using System.Collections.Generic;

public class StickerEffect_TRex : StickerEffectResource, IResolvable
{
    protected int GainHowManyStars => int.Parse(Data.Parameters[0]);
    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_GALAXY", quantity * GainHowManyStars);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { };
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        yield return game.AddFav(quantity * GainHowManyStars, isPlayer, false, false);
    }
}
