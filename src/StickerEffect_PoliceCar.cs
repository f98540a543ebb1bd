/*
 * Lets the resolving side discard between zero and DiscardLimit cards and pays quantity ×
 * StarsPerDiscard stars for each card discarded. The discard texts show the limit, the per-card
 * reward, and the total for the cards selected.
 */
using System.Collections;
using System.Collections.Generic;

public class StickerEffect_PoliceCar :
    StickerEffectResource, IResolvable
{
    int DiscardLimit => int.Parse(Data.Parameters[0]);
    int StarsPerDiscard => int.Parse(Data.Parameters[1]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_POLICECAR",
            DiscardLimit, (quantity * StarsPerDiscard));
    }

    public override string GetDiscardDescription(int quantity, List<Card> cardsToDiscard, int totalCards, int iconSize)
    {
        return "[center]" + Utu.Tr("STICKER_POLICECAR_DISCARD", DiscardLimit) + "[/center]";
    }

    public override string GetDiscardEffectDescription(int quantity, List<Card> cards, int iconSize)
    {
        return "[center]" + Utu.Tr("STICKER_POLICECAR_DISCARD_EFFECT",
            quantity * StarsPerDiscard) + "[/center]";
    }

    public override string GetDiscardEffectDescriptionAfterSelection(int quantity, List<Card> cards, int iconSize)
    {
        // For example, 2 selected cards at quantity 1 and 3 stars each show 6.
        return "[center]" + Utu.Tr("STICKER_POLICECAR_DISCARD_SELECTION",
            quantity * cards.Count * StarsPerDiscard) + "[/center]";
    }

    public override string[] GetKeywords(int quantity)
    {
        return System.Array.Empty<string>();
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        int discardCount = 0;
        // The callback adds one for each card discarded. The minimum of zero allows discarding
        // none.
        yield return game.DiscardCards(
            _ => discardCount++,
            isPlayer, this, quantity, 0, DiscardLimit);
        // For example, quantity 2, 3 stars per discard and 2 discards give 12. With no discards,
        // AddFav receives 0.
        yield return game.AddFav(quantity * StarsPerDiscard * discardCount, isPlayer);
    }
}
