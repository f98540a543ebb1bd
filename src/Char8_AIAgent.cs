/*
 * Chooses plays for an AI opponent by tracking the opponent-area StreakCounter. Streak-generation
 * cards (Guitar, Guitar2, Drums, Drums2) are played only while a follow-up stays affordable.
 * Finisher cards (MusicNote, Synthesizer, Violin, Microphone) are accepted only when no generation
 * card fits the candy left after paying. TryGetFinisher and TryGetStreakGeneration wrap the base
 * TryGetCard lookup with these checks, and the selection and play methods rely on them. Counter
 * removal is delegated entirely to Char2_AIAgent.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;

public class Char8_AIAgent : AIAgent
{
    /// <summary>
    /// Takes Candy when a streak exists and one more candy would make a finisher acceptable.
    /// Otherwise a hand of fewer than 3 cards takes Card, and a larger hand takes Card only if
    /// GetHandCost fits within candyCount.
    /// </summary>
    public override StartSelection EvaluateCardOrCandySelection(Game game, CardPile cards, int candyCount)
    {
        if (game.GetCounterCountOfType<StreakCounter>(Counter.AreaFlags.Opponent) > 0)
        {
            var cardsArray = cards.Cards.ToArray();

            if (!TryGetAnyFinisher(cardsArray, candyCount, out var card))
            {
                if (TryGetAnyFinisher(cardsArray, candyCount + 1, out var card1))
                {
                    return StartSelection.Candy;
                }
            }
        }

        var cardCount = cards.Cards.Count();

        if (cardCount < 3)
        {
            return StartSelection.Card;
        }

        var handCost = GetHandCost(cards);

        if (handCost <= candyCount)
        {
            return StartSelection.Card;
        }

        return StartSelection.Candy;
    }

    public override Card EvaluateCardToPlay(Game game, CardPile cards, int candyCount, int cardsPlayed, bool tryPlayInOrder)
    {  
        if (!cards.Cards.Any())
        {
            return null;
        }

        var streakCount = game.GetCounterCountOfType<StreakCounter>(Counter.AreaFlags.Opponent);
        var cardsArray = cards.Cards.OrderBy(c => c.CardCost.Cost).ToArray();

        // On the first play with 4 or fewer candy, the agent passes unless a streak exists and
        // either a finisher is acceptable now or, at a streak of 10 or more, a Guitar2 or Drums
        // card is affordable.
        if (cardsPlayed == 0 && candyCount <= 4)
        {
            if (streakCount <= 0)
            {
                return null;
            }
            else
            {
                if (!TryGetAnyFinisher(cardsArray, candyCount, out var card))
                {
                    if (streakCount >= 10)
                    {
                        // Passing null excludes no card from the synergy check.
                        if (!CanPayForStreakSynergy(null, candyCount, cardsArray))
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        // With a streak above one, an acceptable finisher wins over further generation.
        if (streakCount > 1)
        {
            if (TryGetAnyFinisher(cardsArray, candyCount, out var card1))
            {
                return card1;
            }
        }

        // Drums2, Guitar and Guitar2 each need a follow-up, and Drums is played only onto an
        // existing streak. HappilyEverAfter and Star come last.
        if (TryGetStreakGeneration<StickerEffect_Drums2>(cardsArray, candyCount, out var cardToPlay)
            || TryGetStreakGeneration<StickerEffect_Guitar>(cardsArray, candyCount, out cardToPlay)
            || TryGetStreakGeneration<StickerEffect_Guitar2>(cardsArray, candyCount, out cardToPlay)
            || (streakCount > 0 && TryGetCard<StickerEffect_Drums>(cardsArray, candyCount, out cardToPlay))
            || TryGetCard<StickerEffect_HappilyEverAfter>(cardsArray, candyCount, out cardToPlay)
            || TryGetCard<StickerEffect_Star>(cardsArray, candyCount, out cardToPlay))
        {
            return cardToPlay;
        }

        // Logs through Godot and passes when no rule matches.
        GD.Print("Warning! Failed to find a card to play in 'Char8_AIAgent'");
        return null;
    }

    private bool TryGetAnyFinisher(Card[] cardsArray, int candyCount, out Card card)
    {
        return TryGetFinisher<StickerEffect_MusicNote>(cardsArray, candyCount, out card)
            || TryGetFinisher<StickerEffect_Synthesizer>(cardsArray, candyCount, out card)
            || TryGetFinisher<StickerEffect_Violin>(cardsArray, candyCount, out card)
            || TryGetFinisher<StickerEffect_Microphone>(cardsArray, candyCount, out card);
    }

    private bool TryGetFinisher<T>(Card[] cards, int candyCount, out Card card) where T : StickerEffectResource
    {
        if (!TryGetCard<T>(cards, candyCount, out card))
        {
            return false;
        }

        // A finisher is accepted when it is the only card, or when no generation card besides it
        // fits the candy left after paying. For example, with 5 candy, a MusicNote costing 2 and a
        // Guitar costing 3, 3 candy is left, the Guitar fits, and the MusicNote is rejected.
        return cards.Length == 1 || !CanPayForStreakGeneration(card, candyCount - card.CardCost.Cost, cards);
    }

    private bool TryGetStreakGeneration<T>(Card[] cards, int candyCount, out Card card) where T : StickerEffectResource
    {
        if (!TryGetCard<T>(cards, candyCount, out card))
        {
            return false;
        }

        // A generation card is accepted when another Guitar2 or Drums card is still affordable
        // after paying for it, or when some finisher costs no more than the full candyCount.
        return CanPayForStreakSynergy(card, candyCount - card.CardCost.Cost, cards) || CanPayForFinisher(candyCount, cards);
    }

    /// <summary>
    /// excluded stops the card being evaluated from counting as its own follow-up.
    /// </summary>
    private bool CanPayForStreakGeneration(Card excluded, int candyCount, IEnumerable<Card> cards)
    {
        return cards.Where(c => c.HasStickerEffect<StickerEffect_Guitar>()
            || c.HasStickerEffect<StickerEffect_Guitar2>()
            || c.HasStickerEffect<StickerEffect_Drums>()
            || c.HasStickerEffect<StickerEffect_Drums2>()).Any(c => c.CardCost.Cost <= candyCount && c != excluded);
    }

    private bool CanPayForFinisher(int candyCount, IEnumerable<Card> cards)
    {
        return cards.Where(c => c.HasStickerEffect<StickerEffect_MusicNote>()
            || c.HasStickerEffect<StickerEffect_Synthesizer>()
            || c.HasStickerEffect<StickerEffect_Violin>()
            || c.HasStickerEffect<StickerEffect_Microphone>()).Any(c => c.CardCost.Cost <= candyCount);
    }

    private bool CanPayForStreakSynergy(Card excluded, int candyCount, IEnumerable<Card> cards)
    {
        return cards.Where(c => c.HasStickerEffect<StickerEffect_Guitar2>() || c.HasStickerEffect<StickerEffect_Drums>()).Any(c => c.CardCost.Cost <= candyCount && c != excluded);
    }

    /// <summary>
    /// True when any card carrying one of the four finisher stickers costs at most candyCount.
    /// </summary>
    private bool HasFinisher(IEnumerable<Card> cards, int candyCount)
    {
        return cards.Any(c => c.CardCost.Cost <= candyCount && (c.HasStickerEffect<StickerEffect_MusicNote>() || c.HasStickerEffect<StickerEffect_Synthesizer>() || c.HasStickerEffect<StickerEffect_Violin>() || c.HasStickerEffect<StickerEffect_Microphone>()));
    }

    /// <summary>
    /// Never discards optionally.
    /// </summary>
    protected override bool TryGetOptionalDiscard(Game game, IEnumerable<Card> hand, int howManyMoreToDiscard, out Card optionalDiscard)
    {
        optionalDiscard = null;
        return false;
    }

    /// <summary>
    /// Discards the cheapest card of the first listed sticker type, else the cheapest card overall;
    /// FirstOrDefault yields null for an empty hand.
    /// </summary>
    protected override Card GetMandatoryDiscard(Game game, IEnumerable<Card> hand)
    {
        var cards = hand.OrderBy(c => c.CardCost.Cost).ToArray();

        if (TryGetCard<StickerEffect_HappilyEverAfter>(cards, out var card)
            || TryGetCard<StickerEffect_Guitar>(cards, out card)
            || TryGetCard<StickerEffect_Drums>(cards, out card)
            || TryGetCard<StickerEffect_Drums2>(cards, out card)
            || TryGetCard<StickerEffect_Guitar2>(cards, out card)
            || TryGetCard<StickerEffect_Violin>(cards, out card))
        {
            return card;
        }

        return cards.FirstOrDefault();
    }

    public override CounterResource EvaluateCounterToRemove(Game game)
    {
        return Char2_AIAgent.EvaluateCounterToRemove_Char2(game);
    }
}
