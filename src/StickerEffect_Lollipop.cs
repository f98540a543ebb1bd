/*
 * Lollipop sticker: grants fav equal to its per-candy parameter times quantity times the candy
 * cost of the card it sits on.
 */
using Godot;
using System.Collections;

public class StickerEffect_Lollipop : StickerEffectResource, IResolvable
{
    protected int GainHowManyStarsForEachCandy
    {
        get { return int.Parse(this.Data.Parameters[0]); }
    }

    public override string GetDescription(int quantity)
    {
        // The general text carries no numbers for one copy; several copies pass only the count.
        if (quantity > 1)
        {
            return Utu.Tr("STICKER_LOLLIPOP_MULTIPLE", quantity);
        }
        return Utu.Tr("STICKER_LOLLIPOP");
    }

    public override string GetCardDescription(int quantity, Card card)
    {
        if (quantity > 1)
        {
            // Example: a parameter of 2, quantity 2 and a card costing 3 give 2*2*3 = 12. A
            // zero-cost card gives nothing.
            return Utu.Tr("STICKER_LOLLIPOP_CARD_MULTIPLE", quantity, GainHowManyStarsForEachCandy * quantity * card.CardCost.Cost);
        }
        return Utu.Tr("STICKER_LOLLIPOP_CARD", GainHowManyStarsForEachCandy * quantity * card.CardCost.Cost);
    }


    public override string[] GetKeywords(int quantity)
    {
        return new string[0];
    }

    public IEnumerator Resolve(Game game, bool isPLayer, int quantity, Card card)
    {
        // The cost is read when the sticker resolves, using the same formula as the card text.
        yield return game.AddFav(GainHowManyStarsForEachCandy * quantity * card.CardCost.Cost, isPLayer);
    }
}
