/*
 * Decides, for one computer-controlled side, whether to take a card or candy at the start of a
 * turn, which card to play, which card to discard and which counter to remove. Card play walks a
 * fixed priority of sticker effects and returns null when none applies. Counter removal is handed
 * to the shared static routine on Char2_AIAgent.
 */
using System.Linq;
using System.Collections.Generic;
using Godot;

public class Char1V2_AIAgent : AIAgent
{
    /// <summary>
    /// Candy is chosen only when candy equals the cheapest card cost plus one. With a cheapest cost
    /// of 3, holding 4 candy gives Candy, while holding 3 or 5 gives Card.
    /// </summary>
    public override StartSelection EvaluateCardOrCandySelection(Game game, CardPile cards, int candyCount)
    {
        // Make sure we have lowest card + 1 so it can charge extra on the next turn to play the select the most optimal card.
        if (GetLowestCardCost(cards) + 1 != candyCount)
        {
            return StartSelection.Card;
        }
        else
        {
            return StartSelection.Candy;
        }

    }

    public override Card EvaluateCardToPlay(Game game, CardPile cards, int candyCount, int cardsPlayed, bool tryPlayInOrder)
    {
        // Returns the cheapest affordable card carrying any of these four effects. The loop body
        // returns on its first element, so it only falls through when no card qualifies.
        foreach (Card card in cards.Cards
                .Where(c => c.CardCost.Cost <= candyCount && (c.HasStickerEffect<StickerEffect_Cookie>()
                || c.HasStickerEffect<StickerEffect_ChocolateSlab>() || c.HasStickerEffect<StickerEffect_SugarGlider>()
                || c.HasStickerEffect<StickerEffect_Mouse>()))
                .OrderBy(c => c.CardCost.Cost))
            return card;

        // StrawHat is considered only from 12 candy upward.
        if (candyCount > 11 && TryGetCard<StickerEffect_StrawHat>(cards.Cards, candyCount, out var selectedCard))
        {
            return selectedCard;
        }

        // Cake is considered only while GetCandyCount(true) is above this side's candy.
        if (game.GetCandyCount(true) > candyCount && TryGetCard<StickerEffect_Cake>(cards.Cards, candyCount, out var selectedCard1))
        {
            return selectedCard1;
        }


        // Moustache is played only as the last card in hand.
        if (cards.Cards.Count() == 1 && TryGetCard<StickerEffect_Moustache>(cards.Cards, candyCount, out var selectedCard4))
        {
            return selectedCard4;
        }

        if (TryGetCard<StickerEffect_Stardust>(cards.Cards, candyCount, out var selectedCard2) ||
            TryGetCard<StickerEffect_Star>(cards.Cards, candyCount, out selectedCard2))
        {
            return selectedCard2;
        }

        if (TryGetCard<StickerEffect_Strawberry>(cards.Cards, candyCount, out var selectedCard3))
        {
            return selectedCard3;
        }

        return null;
    }

    protected override bool TryGetOptionalDiscard(Game game, IEnumerable<Card> hand, int howManyMoreToDiscard, out Card optionalDiscard)
    {
        optionalDiscard = null;

        return false;
    }

    protected override Card GetMandatoryDiscard(Game game, IEnumerable<Card> hand)
    {
        var handArray = hand.ToArray();
        // Mouse is discarded first, then Moustache.
        if (TryGetCard<StickerEffect_Mouse>(handArray, out var selectedCard) || TryGetCard<StickerEffect_Moustache>(handArray, out selectedCard))
            return selectedCard;

        // Failing both, the cheapest card without StrawHat is discarded, or null if every card has
        // StrawHat or the hand is empty.
        return handArray.Where(c => !c.HasStickerEffect<StickerEffect_StrawHat>()).OrderBy(c => c.CardCost.Cost).FirstOrDefault();
    }

    public override CounterResource EvaluateCounterToRemove(Game game)
    {
        return Char2_AIAgent.EvaluateCounterToRemove_Char2(game);
    }
}
