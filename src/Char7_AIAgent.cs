/*
 * Chooses plays for an AI opponent, with the number of global BugCounter tokens steering most
 * decisions. The start-of-turn choice, the card pick and the discard each scan the hand for
 * sticker effects in a fixed priority order. The counter-removal choice walks the counter areas
 * using shared helpers on Char2_AIAgent. The methods keep no state between calls; each reads the
 * game and hand passed in and returns a choice or null.
 */
using System.Collections.Generic;
using System.Linq;

public class Char7_AIAgent : AIAgent
{
    /// <summary>
    /// Takes Candy only when a held QueenBee card would leave the hand unaffordable. Below 3 bugs
    /// the rest of the hand must be payable, and from 3 bugs up the QueenBee card itself must be;
    /// every other hand takes Card.
    /// </summary>
    public override StartSelection EvaluateCardOrCandySelection(Game game, CardPile cards, int candyCount)
    {
        var cardToPlay = cards.Cards.FirstOrDefault(c => c.HasStickerEffect<StickerEffect_QueenBee>());

        if (cardToPlay != null)
        {
            var bugCount = game.GetCounterCountOfType<BugCounter>(Counter.AreaFlags.Global);

            if (bugCount < 3)
            {
                // QueenBee cards are left out of this cost sum. For example, two other cards
                // costing 2 and 3 against 4 candy give 5 > 4, so Candy is chosen.
                var handCost = GetCostOfCards(cards.Cards.Where(c => !c.HasStickerEffect<StickerEffect_QueenBee>()));

                if (handCost > candyCount)
                {
                    return StartSelection.Candy;
                }
            }
            else if (cardToPlay.CardCost.Cost > candyCount)
            {
                // With 3 or more bugs only the QueenBee cost matters: a cost of 5 against 3 candy
                // picks Candy.
                return StartSelection.Candy;
            }
        }

        return StartSelection.Card;
    }

    /// <summary>
    /// Returns the next card to play, or null. It tries a QueenBee play first, then priorities that
    /// depend on the bug count, then any cheap filler card.
    /// </summary>
    public override Card EvaluateCardToPlay(Game game, CardPile cards, int candyCount, int cardsPlayed, bool tryPlayInOrder)
    {   
        if (!cards.Cards.Any())
        {
            return null;
        }

        var cardToPlay = cards.Cards.FirstOrDefault(c => c.HasStickerEffect<StickerEffect_QueenBee>());
        var bugCount = game.GetCounterCountOfType<BugCounter>(Counter.AreaFlags.Global);

        // QueenBee is played only when it is affordable and at least 4 bugs are in play; otherwise
        // it is held, and the filler loop below skips it.
        if (cardToPlay != null && cardToPlay.CardCost.Cost <= candyCount)
        {
            if (bugCount >= 4)
            {
                return cardToPlay;
            }
        }

        // Sorting by ascending cost means a first-match search over cardsArray meets cheaper cards
        // first.
        var cardsArray = cards.Cards.OrderBy(c => c.CardCost.Cost).ToArray();

        // With at most one bug, AntNest, Poop and Scorpion cards jump ahead of the general
        // priority list.
        if (bugCount <= 1)
        {
            if (TryGetCard<StickerEffect_AntNest>(cardsArray, candyCount, out var card)
            || TryGetCard<StickerEffect_Poop>(cardsArray, candyCount, out card)
            || TryGetCard<StickerEffect_Scorpion>(cardsArray, candyCount, out card))
            {
                return card;
            }
        }

        // General priority list. GiantCentipede and PrayingMantis need at least 2 bugs and Frog
        // needs at least 4, so at 1 bug a Frog is passed over here and also refused by the loop
        // below.
        if (TryGetCard<StickerEffect_WaterLily>(cardsArray, candyCount, out var card1)
            || TryGetCard<StickerEffect_Snake>(cardsArray, candyCount, out card1)
            || TryGetCard<StickerEffect_Scorpion>(cardsArray, candyCount, out card1)
            || (bugCount >= 2 && TryGetCard<StickerEffect_GiantCentipede>(cardsArray, candyCount, out card1))
            || (bugCount >= 2 && TryGetCard<StickerEffect_PrayingMantis>(cardsArray, candyCount, out card1))
            || (bugCount >= 4 && TryGetCard<StickerEffect_Frog>(cardsArray, candyCount, out card1))
            || TryGetCard<StickerEffect_Poop>(cardsArray, candyCount, out card1))
        {
            return card1;
        }

        // Fallback: the cheapest affordable card that is not a Frog, GiantCentipede, PrayingMantis
        // or QueenBee; above 3 bugs, AntNest and Poop are refused as well.
        foreach (var card in cardsArray)
        {
            if (bugCount <= 3 || (!card.HasStickerEffect<StickerEffect_AntNest>() && !card.HasStickerEffect<StickerEffect_Poop>()))
            {
                if (!card.HasStickerEffect<StickerEffect_Frog>()
                    && !card.HasStickerEffect<StickerEffect_GiantCentipede>()
                    && !card.HasStickerEffect<StickerEffect_PrayingMantis>()
                    && !card.HasStickerEffect<StickerEffect_QueenBee>()
                    && card.CardCost.Cost <= candyCount)
                {
                    return card;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Never discards optionally; it always reports no discard.
    /// </summary>
    protected override bool TryGetOptionalDiscard(Game game, IEnumerable<Card> hand, int howManyMoreToDiscard, out Card optionalDiscard)
    {
        optionalDiscard = null;
        return false;
    }

    /// <summary>
    /// Discards the cheapest card of the first sticker type found in the order below, else the
    /// cheapest card overall. First() throws on an empty sequence, so hand must hold at least one
    /// card.
    /// </summary>
    protected override Card GetMandatoryDiscard(Game game, IEnumerable<Card> hand)
    {
        var cardArray = hand.OrderBy(c => c.CardCost.Cost).ToArray();

        if (TryGetCard<StickerEffect_GiantCentipede>(cardArray, out var card1)
            || TryGetCard<StickerEffect_Scorpion>(cardArray, out card1)
            || TryGetCard<StickerEffect_Frog>(cardArray, out card1)
            || TryGetCard<StickerEffect_PrayingMantis>(cardArray, out card1)
            || TryGetCard<StickerEffect_WaterLily>(cardArray, out card1)
            || TryGetCard<StickerEffect_AntNest>(cardArray, out card1)
            || TryGetCard<StickerEffect_Snake>(cardArray, out card1))
        {
            return card1;
        }

        return cardArray.First();
    }

    /// <summary>
    /// Picks a counter to remove by walking a fixed priority chain over the opponent, global and
    /// player areas, then three fallback sweeps; returns null if no counter qualifies.
    /// </summary>
    public override CounterResource EvaluateCounterToRemove(Game game)
    {
        var opponentCounters = game.GetCounters(Counter.AreaFlags.Opponent);
        var globalCounters = game.GetCounters(Counter.AreaFlags.Global);

        var playerCounters = game.GetCounters(Counter.AreaFlags.Player);
        // stop compares GetFav(false) less the opponent-area penalties with GetFav(true) plus the
        // player-area potential. A StegosaurCounter is targeted only while the first value is
        // strictly larger.
        var npcFavStars = game.GetFav(false) - Char2_AIAgent.NpcFavDetrimentalEffects(opponentCounters);
        var playerFavStars = game.GetFav(true) + Char2_AIAgent.PlayerFavPotential(playerCounters);
        var stop = npcFavStars > playerFavStars;

        // Because && binds tighter than ||, a Dandelion stack with quantity 1 ranks right after
        // Pterodactylus. A Dandelion stack of any other quantity is reached again only after
        // Tulip.
        if (Char2_AIAgent.TryGetCounter<CatCounter>(opponentCounters, out var counter)
            || Char2_AIAgent.TryGetCounter<CandyTaxCounter>(globalCounters, out counter)
            || (stop && Char2_AIAgent.TryGetCounter<StegosaurCounter>(globalCounters, out counter))
            || Char2_AIAgent.TryGetCounter<PterodactylusCounter>(playerCounters, out counter) || ((Char2_AIAgent.TryGetCounter<DandelionCounter>(playerCounters, out counter)) && counter.Quantity == 1

            || Char2_AIAgent.TryGetCounter<PoisonCounter>(opponentCounters, out counter)
            || Char2_AIAgent.TryGetCounter<PigeonCounter>(playerCounters, out counter)
            || Char2_AIAgent.TryGetCounter<HenCounter>(playerCounters, out counter)
            || Char2_AIAgent.TryGetCounter<ChickenCounter>(playerCounters, out counter)
            || Char2_AIAgent.TryGetCounter<ChickenEggCounter>(playerCounters, out counter)
            || Char2_AIAgent.TryGetCounter<QuestCounter>(playerCounters, out counter)
            || Char2_AIAgent.TryGetCounter<TulipCounter>(playerCounters, out counter)
            || Char2_AIAgent.TryGetCounter<DandelionCounter>(playerCounters, out counter)
            || Char2_AIAgent.TryGetCounter<ParrotCounter>(playerCounters, out counter)
            || Char2_AIAgent.TryGetCounter<CowboyHatCounter>(globalCounters, out counter)
            || Char2_AIAgent.TryGetCounter<CoinCounter>(playerCounters, out counter)
            || Char2_AIAgent.TryGetCounter<WaterLilyCounter>(playerCounters, out counter)
            || Char2_AIAgent.TryGetCounter<SnakeCounter>(playerCounters, out counter)
            || Char2_AIAgent.TryGetCounter<FishCounter>(globalCounters, out counter)
            || Char2_AIAgent.TryGetCounter<MarigoldCounter>(playerCounters, out counter)))
        {
            return counter;
        }

        // Next comes the first player-area counter that is neither a BaseBall nor a TennisBall
        // counter.
        foreach (var oppCounter in playerCounters)
        {
            var oppCounterResource = oppCounter.CounterResource;

            if (!(oppCounterResource is BaseBallCounter || oppCounterResource is TennisBallCounter))
            {
                counter = oppCounter.CounterResource;
                return counter;
            }
        }

        // Then the first global counter that is not a BugCounter.
        foreach (var oppCounter in globalCounters)
        {
            var oppCounterResource = oppCounter.CounterResource;

            if (!(oppCounterResource is BugCounter))
            {
                counter = oppCounter.CounterResource;
                return counter;
            }
        }

        // Last, an opponent-area Poison, TennisBall or BaseBall counter.
        foreach (var oppCounter in opponentCounters)
        {
            var oppCounterResource = oppCounter.CounterResource;

            if (oppCounterResource is PoisonCounter || oppCounterResource is TennisBallCounter || oppCounterResource is BaseBallCounter)
            {
                counter = oppCounter.CounterResource;
                return counter;
            }
        }

        return null;
    }
}
