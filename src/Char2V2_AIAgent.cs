/*
 * Bases its choices on the fever bar multiplier. One priority function, GetCardBasedOnFeverMult,
 * drives both the card-or-candy choice and the card to play, while discards follow their own
 * fever-based order. Counter removal is handed to Char2_AIAgent's shared routine.
 */
using System.Linq;
using System.Collections.Generic;
using Godot;

public class Char2V2_AIAgent : AIAgent
{
    public override StartSelection EvaluateCardOrCandySelection(Game game, CardPile cards, int candyCount)
    {
        var cardsArray = cards.Cards.ToArray();

        var feverMult = game.FeverBar.FeverMultiplier;

        if (GetCardBasedOnFeverMult(game, candyCount, cardsArray, feverMult) != null) return StartSelection.Card;

        // Candy is taken only when nothing is playable now but something would be with one more
        // candy. If one extra candy still unlocks nothing, Card is taken.
        if (GetCardBasedOnFeverMult(game, candyCount + 1, cardsArray, feverMult) == null) return StartSelection.Card;

        return StartSelection.Candy;
    }

    public override Card EvaluateCardToPlay(Game game, CardPile cards, int candyCount, int cardsPlayed, bool tryPlayInOrder)
    {
        var cardsArray = cards.Cards.ToArray();
        var feverMult = game.FeverBar.FeverMultiplier;

        return GetCardBasedOnFeverMult(game, candyCount, cardsArray, feverMult);
    }

    /// <summary>
    /// Looks through hand, discard and draw pile, so a Helicopter anywhere this side owns it
    /// counts.
    /// </summary>
    private static bool OwnsAHelicopter(Game game)
    {
        var hand = game.NPCHand.Cards;
        var discard = game.NPCDiscard.Cards;
        var deck = game.NPCDraw.Cards;

        return hand.Any(c => c.HasStickerEffect<StickerEffect_Helicopter>()) ||
        discard.Any(c => c.HasStickerEffect<StickerEffect_Helicopter>()) ||
        deck.Any(c => c.HasStickerEffect<StickerEffect_Helicopter>());
    }

    private static Card GetCardBasedOnFeverMult(Game game, int candyCount, Card[] hand, int feverMult)
    {
        // Crocodile is played once the summed quantity of all counters in every area exceeds 5.
        if (game.GetCounters(Counter.AreaFlags.All).Sum(c => c.Quantity) > 5 && TryGetCard<StickerEffect_Crocodile>(hand, candyCount, out var card))
        {
            return card;
        }

        if (TryGetCard<StickerEffect_SugarGlider>(hand, candyCount, out card)) return card;

        // Each fever-gated card is tried only in its listed fever state, and UFO covers every
        // multiplier at or below NoChange.
        if (feverMult == (int)FeverBar.FeverStates.MinusSnake && TryGetCard<StickerEffect_SpaceRocket>(hand, candyCount, out card)) return card;

        if (feverMult <= (int)FeverBar.FeverStates.NoChange && TryGetCard<StickerEffect_UFO>(hand, candyCount, out card)) return card;

        if (feverMult == (int)FeverBar.FeverStates.Lightning && TryGetCard<StickerEffect_Satellite>(hand, candyCount, out card)) return card;

        if (TryGetCard<StickerEffect_Helicopter>(hand, candyCount, out card)) return card;

        // Star is held back while any Helicopter is owned.
        if (!OwnsAHelicopter(game) && TryGetCard<StickerEffect_Star>(hand, candyCount, out card)) return card;

        return null;
    }

    protected override bool TryGetOptionalDiscard(Game game, IEnumerable<Card> hand, int howManyMoreToDiscard, out Card optionalDiscard)
    {
        // Ordered most expensive first, so the optional discard is the most costly card without
        // UFO.
        var cardArr = hand.OrderByDescending(c => c.CardCost.Cost).ToArray();

        // Optional discards happen only while the multiplier is below 4. There is none otherwise,
        // and none when every card has UFO.
        if (game.FeverBar.FeverMultiplier < 4)
        {
            foreach (var c in cardArr)
            {
                if (c.HasStickerEffect<StickerEffect_UFO>()) continue;
                optionalDiscard = c;
                return true;
            }
        }

        optionalDiscard = null;

        return false;
    }

    protected override Card GetMandatoryDiscard(Game game, IEnumerable<Card> hand)
    {
        var cardArr = hand.OrderByDescending(c => c.CardCost.Cost).ToArray();

        // Crocodile is discarded below 5 total counters, while playing it needs more than 5. At
        // exactly 5 it is neither played nor discarded by these rules.
        if (game.GetCounters(Counter.AreaFlags.All).Sum(c => c.Quantity) < 5 && TryGetCard<StickerEffect_Crocodile>(cardArr, out var card)) return card;

        var feverMult = game.FeverBar.FeverMultiplier;

        // UFO is discarded above NoChange, the reverse of its play range. SpaceRocket is discarded
        // in Lightning, and Satellite at any multiplier below Lightning.
        if (feverMult > (int)FeverBar.FeverStates.NoChange && TryGetCard<StickerEffect_UFO>(cardArr, out card)) return card;

        if (feverMult == (int)FeverBar.FeverStates.Lightning && TryGetCard<StickerEffect_SpaceRocket>(cardArr, out card)) return card;

        if (feverMult < (int)FeverBar.FeverStates.Lightning && TryGetCard<StickerEffect_Satellite>(cardArr, out card)) return card;

        // Fallback: the most expensive card, or null for an empty hand.
        return cardArr.FirstOrDefault();
    }

    public override CounterResource EvaluateCounterToRemove(Game game)
    {
        return Char2_AIAgent.EvaluateCounterToRemove_Char2(game);
    }
}
