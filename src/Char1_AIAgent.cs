/*
 * Takes candy whenever the whole hand costs more than the candy held. Plays cards by a fixed
 * sticker-effect priority, falling back to the first affordable card, and discards by a separate
 * priority list. It never makes optional discards and uses Char2_AIAgent's shared routine to pick
 * counters to remove.
 */
using System.Linq;
using System.Collections.Generic;

public class Char1_AIAgent : AIAgent
{
    public override StartSelection EvaluateCardOrCandySelection(Game game, CardPile cards, int candyCount)
    {
        // Example: a hand costing 7 in total with 5 candy gives Candy, while 7 or more candy gives
        // Card.
        if (GetHandCost(cards) > candyCount)
        return StartSelection.Candy;

        return StartSelection.Card;
    }

    public override Card EvaluateCardToPlay(Game game, CardPile hand, int candyCount, int cardsPlayed, bool tryPlayInOrder)
    {
        // Effects are tried in this order and the first hit wins, so ChocolateSlab beats Cookie
        // and Star is tried last.
        if (TryGetCard<StickerEffect_ChocolateSlab>(hand.Cards, candyCount, out var selectedCard) ||
            TryGetCard<StickerEffect_Cookie>(hand.Cards, candyCount, out selectedCard) ||
            TryGetCard<StickerEffect_TopHat>(hand.Cards, candyCount, out selectedCard) ||
            TryGetCard<StickerEffect_GuineaPig>(hand.Cards, candyCount, out selectedCard) ||
            TryGetCard<StickerEffect_Wand>(hand.Cards, candyCount, out selectedCard) ||
            TryGetCard<StickerEffect_Galaxy>(hand.Cards, candyCount, out selectedCard) ||
            TryGetCard<StickerEffect_Stardust>(hand.Cards, candyCount, out selectedCard) ||
            TryGetCard<StickerEffect_Star>(hand.Cards, candyCount, out selectedCard)
            )
        {
            return selectedCard;
        }
        // Fallback: the first affordable card in hand order, or null if none is affordable.
        return hand.Cards.FirstOrDefault(c => c.CardCost.Cost <= candyCount);

    }

    protected override bool TryGetOptionalDiscard(Game game, IEnumerable<Card> hand, int howManyMoreToDiscard, out Card optionalDiscard)
    {
        optionalDiscard = null;

        return false;
    }

    protected override Card GetMandatoryDiscard(Game game, IEnumerable<Card> hand)
    {
        // && binds tighter than ||, so a Stardust or Galaxy card that also has Wand is rejected
        // and the search moves on to the next effect.
        if (
            TryGetCard<StickerEffect_Star>(hand, out var selectedCard) ||
            TryGetCard<StickerEffect_Stardust>(hand, out selectedCard) && !selectedCard.HasStickerEffect<StickerEffect_Wand>() ||
            TryGetCard<StickerEffect_Galaxy>(hand, out selectedCard) && !selectedCard.HasStickerEffect<StickerEffect_Wand>() ||
            TryGetCard<StickerEffect_Cookie>(hand, out selectedCard) ||
            TryGetCard<StickerEffect_ChocolateSlab>(hand, out selectedCard) ||
            TryGetCard<StickerEffect_Wand>(hand, out selectedCard) ||
            TryGetCard<StickerEffect_GuineaPig>(hand, out selectedCard) ||
            TryGetCard<StickerEffect_TopHat>(hand, out selectedCard)
        )
        {
            return selectedCard;
        }

        // Fallback when no listed effect is found: the first card, or null for an empty hand.
        return hand.FirstOrDefault();
    }

    public override CounterResource EvaluateCounterToRemove(Game game)
    {
        return Char2_AIAgent.EvaluateCounterToRemove_Char2(game);
    }
}
