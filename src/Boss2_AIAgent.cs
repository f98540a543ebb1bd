/*
 * Boss agent built around pirate, beach and vermin sticker effects. EvaluateCardOrCandySelection
 * counts playable candidates with GetPlayableCardCandidateCount, which uses roughly the same gates
 * as EvaluateCardToPlay. EvaluateCardToPlay walks a fixed priority list in which most steps depend
 * on fav values, counter presence or a card count read from the game. Robin cards are dumped first
 * on both discard paths, and counter removal is delegated to Char2_AIAgent.
 */
using System.Linq;
using System.Collections.Generic;

public class Boss2_AIAgent : AIAgent
{
    public override StartSelection EvaluateCardOrCandySelection(Game game, CardPile cards, int candyCount)
    {
        Card[] cardArray = cards.Cards.ToArray();
        var playableCards = GetPlayableCardCandidateCount(game, cardArray, candyCount);
        // Candy is chosen only when more than one candidate exists and hand cost exceeds candy.
        // For example, 2 candidates, a hand cost of 6 and 4 candy gives Candy, but a single
        // candidate always gives Card.
        return playableCards > 1 && GetHandCost(cards) > candyCount ? StartSelection.Candy : StartSelection.Card;
    }

    /// <summary>
    /// Each card is counted at most once, because the else-if chain stops at the first matching
    /// group. The gates mirror EvaluateCardToPlay: PirateShip needs npcFav of at least 3,
    /// TreasureMap needs any player counter, pirate accessories need plrFav of at least 5, and
    /// Cockroach or Cannon needs a nonzero card count.
    /// </summary>
    int GetPlayableCardCandidateCount(Game game, Card[] cards, int candyCount)
    {
        int count = 0;
        int npcHandCardCount = game.GetPlayerHandAndPlayQueueCards().Count();
        int npcFav = game.GetCandyCount(false);
        int plrFav = game.GetFav(true);
        var playerCounters = game.GetCounters(Counter.AreaFlags.Player);
        
        foreach (var card in cards)
        {
            // Cards costing zero or less, or more than candyCount, are never counted, even if
            // their effect would qualify.
            if (card.CardCost.Cost <= 0 || card.CardCost.Cost > candyCount)
                continue;

            if (card.HasStickerEffect<StickerEffect_PalmTree>() || card.HasStickerEffect<StickerEffect_SunLounger>() ||
                 card.HasStickerEffect<StickerEffect_Parasol>() || card.HasStickerEffect<StickerEffect_Mushroom>() ||
                 card.HasStickerEffect<StickerEffect_JackInTheBoxClosed>())
            {
                ++count;
            }
            else if (npcFav >= 3 && card.HasStickerEffect<StickerEffect_PirateShip>())
            {
                ++count;
            }
            else if (playerCounters.Count() > 0 && card.HasStickerEffect<StickerEffect_TreasureMap>())
            {
                ++count;
            }
            else if (plrFav >= 5 && (card.HasStickerEffect<StickerEffect_PirateHat>() ||
                 card.HasStickerEffect<StickerEffect_PirateHook>() || card.HasStickerEffect<StickerEffect_EyePatch>()))
            {
                ++count;
            }
            else if (npcHandCardCount > 0 && (card.HasStickerEffect<StickerEffect_Cockroach>() || 
                        card.HasStickerEffect<StickerEffect_PirateCannon>()) && !card.HasStickerEffect<StickerEffect_PirateShip>())
            {
                ++count;
            }
        }

        return count;
    }

    public override Card EvaluateCardToPlay(Game game, CardPile cards, int candyCount, int cardsPlayed, bool tryPlayInOrder)
    {
        var array = cards.Cards.ToArray();
        int npcHandCardCount = game.GetPlayerHandAndPlayQueueCards().Count();
        int npcFav = game.GetCandyCount(false);
        int plrFav = game.GetFav(true);
        var playerCounters = game.GetCounters(Counter.AreaFlags.Player);

        // Robin is returned only when it is free or its cost exceeds candyCount by at least 2. For
        // example, cost 5 with 3 candy gives 2, so it is played; cost 4 with 3 candy falls
        // through.
        if (TryGetCard<StickerEffect_Robin>(array, candyCount, out Card card))
        {
            var cost = card.CardCost.Cost;
            if(cost <= 0 || cost - candyCount >= 2)
                return card;
        }

        if (npcFav >= 3 &&
            TryGetCard<StickerEffect_PirateShip>(array, candyCount, out card))
            return card;

        // A Cannon card that also has PirateShip is skipped, so PirateShip cards are only played
        // under the npcFav rule above.
        if (npcHandCardCount > 0 && TryGetCard<StickerEffect_PirateCannon>(array, candyCount, out card) &&
             !card.HasStickerEffect<StickerEffect_PirateShip>())
            return card;

        if (plrFav >= 5)
        {
            if(TryGetCard<StickerEffect_PirateHat>(array, candyCount, out card) ||
                TryGetCard<StickerEffect_PirateHook>(array, candyCount, out card) ||
                TryGetCard<StickerEffect_EyePatch>(array, candyCount, out card))
            {
                // An accessory that also carries Cockroach is played only when npcHandCardCount is
                // positive, which matches the Cockroach rule further down.
                if(!card.HasStickerEffect<StickerEffect_Cockroach>() || npcHandCardCount > 0)
                return card;
            }
        }
        
        if (npcHandCardCount > 0 && TryGetCard<StickerEffect_Cockroach>(array, candyCount, out card))
            return card;

        // Mushroom is played only while the opponent area holds no MushroomCounter.
        if (game.GetCounterCountOfType<MushroomCounter>(Counter.AreaFlags.Opponent) <= 0 &&
            TryGetCard<StickerEffect_Mushroom>(array, candyCount, out card))
            return card;
        
        if (playerCounters.Count() > 0 && TryGetCard<StickerEffect_TreasureMap>(array, candyCount, out card))
            return card;
        
        // These unconditional effects form the last tier, tried in the listed order.
        if (TryGetCard<StickerEffect_JackInTheBoxClosed>(array, candyCount, out card) ||
             TryGetCard<StickerEffect_PalmTree>(array, candyCount, out card) ||
             TryGetCard<StickerEffect_SunLounger>(array, candyCount, out card) ||
             TryGetCard<StickerEffect_Parasol>(array, candyCount, out card))
            return card;

        return null;
    }

    protected override bool TryGetOptionalDiscard(Game game, IEnumerable<Card> hand, int howManyMoreToDiscard, out Card optionalDiscard)
    {
        // Any Robin in hand is discarded optionally; otherwise nothing is.
        if (TryGetCard<StickerEffect_Robin>(hand, out optionalDiscard))
            return true;

        return false;
    }

    protected override Card GetMandatoryDiscard(Game game, IEnumerable<Card> hand)
    {
        var array = hand.OrderBy(c => c.CardCost.Cost).ToArray();
        
        // The mandatory discard order starts with Robin and ends with PirateShip, searched over
        // the cost-sorted array. If none match, the cheapest card is used.
        if (TryGetCard<StickerEffect_Robin>(array, out Card card) ||
            TryGetCard<StickerEffect_Spider>(array, out card) || TryGetCard<StickerEffect_Mushroom>(array, out card) ||
            TryGetCard<StickerEffect_Pigeon>(array, out card) || TryGetCard<StickerEffect_JackInTheBoxClosed>(array, out card) ||
            TryGetCard<StickerEffect_Cockroach>(array, out card) || TryGetCard<StickerEffect_Mouse>(array, out card) ||
            TryGetCard<StickerEffect_PirateShip>(array, out card))
            return card;

        //otherwise first card is fine
        return array.FirstOrDefault();
    }

    public override CounterResource EvaluateCounterToRemove(Game game) => Char2_AIAgent.EvaluateCounterToRemove_Char2(game);
}
