/*
 * Forces the other side to discard an exact number of cards. The number is the first parameter
 * plus one per extra sticker, capped at that side's hand size. Resolve stores the number in
 * _discardCount and passes this resource to DiscardCards, and GetDiscardDescription reads the
 * stored count for its text.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Godot;

public class StickerEffect_PirateCannon : StickerEffectResource, IResolvable
{
    /// <summary>
    /// Written by Resolve and read by GetDiscardDescription. It stays zero until the first resolve.
    /// </summary>
    private int _discardCount;

    private int DiscardHowManyCards => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_PIRATECANNON",
            GetDiscardHowManyCards(quantity), quantity
        );
    }

    public override string GetDiscardDescription(int quantity, List<Card> cardsToDiscard,
        int totalCards, int iconSize)
    {
        // Clamps the stored count into the range 0 to totalCards.
        return "[center]" + Utu.Tr("STICKER_PIRATECANNON_DISCARD",
            Mathf.Clamp(_discardCount, 0, totalCards)) + "[/center]";
    }

    public override string GetDiscardEffectDescription(int quantity, List<Card> cards, int iconSize)
    {
        return "[center]" + Utu.Tr("STICKER_PIRATECANNON_DISCARD_EFFECT") + "[/center]";
    }

    public override string GetDiscardEffectDescriptionAfterSelection(int quantity, List<Card> cards, int iconSize)
    {
        return "[center]" + Utu.Tr("STICKER_PIRATECANNON_DISCARD_SELECTION") + "[/center]";
    }

    public override string[] GetKeywords(int quantity)
    {
        return System.Array.Empty<string>();
    }

    private int GetDiscardHowManyCards(int quantity)
    {
        return DiscardHowManyCards + (quantity - 1);
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // The target is the other side, so a player resolve reads the NPC hand.
        var hand = isPlayer ? game.NPCHand : game.PlayerHand;
        _discardCount = Mathf.Min(GetDiscardHowManyCards(quantity), hand.Cards.Count());
        // An empty hand or a zero count skips the discard entirely.
        if (_discardCount <= 0)
        {
            yield break;
        }

        // The minimum and maximum are both _discardCount, so exactly that many cards are
        // discarded, with no per-card callback.
        yield return game.DiscardCards(null, !isPlayer, this, quantity,
            _discardCount, _discardCount);
    }
}
