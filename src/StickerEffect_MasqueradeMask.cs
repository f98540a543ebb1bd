/*
 * Masquerade Mask sticker: both sides discard their whole hand, then each draws the same number of
 * cards, a parameter plus one for each extra copy.
 */
using Godot;
using System.Collections;

public class StickerEffect_MasqueradeMask : StickerEffectResource, IResolvable
{
    private int DrawHowManyCards
    {
        get { return int.Parse(this.Data.Parameters[0]); }
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_MASQUERADEMASK", DrawHowManyCards + (quantity - 1));
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[0];
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // Both discards finish before any draw, and the resolving side goes first in each pair of
        // steps.
        yield return game.DiscardAllCards(isPlayer);
        yield return game.DiscardAllCards(!isPlayer);
        yield return game.DrawCards(isPlayer, DrawHowManyCards + (quantity - 1));
        yield return game.DrawCards(!isPlayer, DrawHowManyCards + (quantity - 1));
    }
}
