/*
 * Orc sticker: grants fav multiplied by quantity, but only on a card that has at most one visible
 * sticker.
 */
using Godot;
using System;
using System.Collections;
using System.Linq;

public class StickerEffect_Orc : StickerEffectResource, IResolvable
{
    protected int GainHowManyStars
    {
        get { return int.Parse(this.Data.Parameters[0]); }
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_ORC", GainHowManyStars * quantity);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[0];
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // If the card has more than one visible sticker, no fav is granted.
        if (card.GetStickerEffects().Where(x => x.Visible).Count() > 1)
        {
            yield break;
        }
        
        yield return game.AddFav(GainHowManyStars * quantity, isPlayer);
    }
}
