/*
 * Boss agent that favours candy effects, queen bee protection and vehicle cards. Card play is a
 * long priority list gated by fav values, counter totals and hand size, and PlayerFavPotential
 * adds projected player fav from flower counters. The discard methods shield a lone QueenBee and
 * shed vehicles first. This agent has its own counter-removal routine that compares adjusted favs
 * through Char2_AIAgent helpers and falls back through player, global and opponent counters.
 */
using System.Linq;
using System.Collections.Generic;

public class Boss3_AIAgent : AIAgent
{
    public override StartSelection EvaluateCardOrCandySelection(Game game, CardPile cards, int candyCount)
    {
        // If no SugarGlider is reachable with the current candy but one would be with one more
        // candy, candy is taken so SugarGlider can be played next.
        if (!TryGetCard<StickerEffect_SugarGlider>(cards.Cards, candyCount, out _) &&
            TryGetCard<StickerEffect_SugarGlider>(cards.Cards, candyCount + 1, out _))
            return StartSelection.Candy;
        // A one-card hand whose cheapest cost fits the candy is taken as a card. Otherwise 2 or
        // more candy means Card, and 0 or 1 means Candy.
        if (cards.Cards.Count() == 1 && GetLowestCardCost(cards) <= candyCount)
            return StartSelection.Card;
        return candyCount >= 2 ? StartSelection.Card : StartSelection.Candy;
    }

    public override Card EvaluateCardToPlay(Game game, CardPile cards, int candyCount, int cardsPlayed, bool tryPlayInOrder)
    {
        var array = cards.Cards.ToArray();
        int plrFav = game.GetFav(true);
        // candyCount2 comes from GetCandyCount(true) and gates PirateShip below, separately from
        // the candyCount parameter.
        int candyCount2 = game.GetCandyCount(true);

        if (TryGetCard<StickerEffect_SugarGlider>(array, candyCount, out Card card) ||
            TryGetCard<StickerEffect_Cookie>(array, candyCount, out card))
            return card;
        
        int npcFav = game.GetFav(false);
        var playerCounters = game.GetCounters(Counter.AreaFlags.Player);
        // Dragon is played when projected player fav leads npcFav by more than 100, or when the
        // FishCounter count exceeds npcFav, and only while the opponent has no CatCounter. For
        // example, plrFav 90 plus potential 15 against npcFav 0 gives 105 > 100.
        if ((plrFav + PlayerFavPotential(playerCounters) > npcFav + 100 ||
            game.GetCounterCountOfType<FishCounter>() > npcFav)
            && game.GetCounterCountOfType<CatCounter>(Counter.AreaFlags.Opponent) <= 0 &&
             TryGetCard<StickerEffect_Dragon>(array, candyCount, out card))
            return card;

        // TreasureMap requires the quantities of all player counters to total more than 5, not
        // merely that counters exist.
        if (playerCounters.Sum(c => c.Quantity) > 5 && TryGetCard<StickerEffect_TreasureMap>(array, candyCount, out card))
            return card;

        // QueenBee is played only when it is the sole card in hand.
        if (array.Length == 1 && TryGetCard<StickerEffect_QueenBee>(array, candyCount, out card))
            return card;

        // With 5 or fewer cards and a QueenBee available, PoliceCar is played instead, and
        // QueenBee stays in hand.
        if (array.Length <= 5 && TryGetCard<StickerEffect_QueenBee>(array, candyCount, out var _) &&
            TryGetCard<StickerEffect_PoliceCar>(array, candyCount, out card))
            return card;

        // PoliceCar is also played when the hand holds at least two vehicle cards, as counted by
        // GetHowManyDiscardCandidatesInHand.
        if (GetHowManyDiscardCandidatesInHand(array) >= 2 &&
             TryGetCard<StickerEffect_PoliceCar>(array, candyCount, out card))
            return card;

        if (candyCount2 > 1 && TryGetCard<StickerEffect_PirateShip>(array, candyCount, out card))
            return card;

        if (plrFav >= 4 && TryGetCard<StickerEffect_PirateHat>(array, candyCount, out card))
            return card;

        // This count is read here, so it is only computed when every earlier rule has failed.
        int npcHandCardCount = game.GetPlayerHandAndPlayQueueCards().Count();

        // Cockroach is the only effect in this tier with a condition. It needs npcHandCardCount
        // above zero.
        if (TryGetCard<StickerEffect_ChickenEgg>(array, candyCount, out card) ||
            TryGetCard<StickerEffect_Crown>(array, candyCount, out card) || TryGetCard<StickerEffect_Tulip>(array, candyCount, out card) ||
            TryGetCard<StickerEffect_Pterodactylus>(array, candyCount, out card) || TryGetCard<StickerEffect_Cat>(array, candyCount, out card) ||
            (npcHandCardCount > 0 && TryGetCard<StickerEffect_Cockroach>(array, candyCount, out card)) ||
             TryGetCard<StickerEffect_BaseBall>(array, candyCount, out card))
            return card;

        // GiantCentipede needs at least 2 BugCounters and is the last thing tried before returning
        // null.
        if (game.GetCounterCountOfType<BugCounter>() >= 2 && TryGetCard<StickerEffect_GiantCentipede>(array, candyCount, out card))
            return card;

        return null;
    }

    /// <summary>
    /// Adds the quantity of the first Marigold counter and the first Tulip counter, plus a flat 12
    /// when the first Dandelion counter has quantity 3 or more. For example, Marigold 2, Tulip 1
    /// and Dandelion 3 give 15. An empty list gives 0.
    /// </summary>
    public static int PlayerFavPotential(List<Counter> playerCounters)
    {
        if (playerCounters.Count <= 0)
            return 0;

        int num = 0;
        Counter counter = playerCounters.FirstOrDefault(c => c.CounterResource is MarigoldCounter);
        if (counter != null)
            num = (num += counter.Quantity);
        
        Counter counter2 = playerCounters.FirstOrDefault(c => c.CounterResource is TulipCounter);
        if (counter2 != null)
            num = (num += counter2.Quantity);

        Counter counter3 = playerCounters.FirstOrDefault(c => c.CounterResource is DandelionCounter);
        if (counter3 != null && counter3.Quantity >= 3)
            num += 12;

        return num;
    }

    /// <summary>
    /// Counts cards with a FireEngine, Taxi or Airplane effect. A card with several of these is
    /// counted once.
    /// </summary>
    int GetHowManyDiscardCandidatesInHand(Card[] cards)
    {
        int num = 0;
        foreach (Card card in cards)
        {
            if (card.HasStickerEffect<StickerEffect_FireEngine>() ||
                card.HasStickerEffect<StickerEffect_Taxi>() || card.HasStickerEffect<StickerEffect_Airplane>())
            {
                ++num;
            }
        }
        return num;
    }

    protected override bool TryGetOptionalDiscard(Game game, IEnumerable<Card> hand, int howManyMoreToDiscard, out Card optionalDiscard)
    {
        var array = hand.OrderBy(c => c.CardCost.Cost).ToArray();
        if(TryGetCard<StickerEffect_QueenBee>(array, out var card))
        {
            // When discarding would leave at most one card (for example, 3 in hand with 2 more to
            // discard), the cheapest non-QueenBee card is discarded. This returns false if every
            // card is a QueenBee. Otherwise the QueenBee check is skipped and vehicles are tried.
            if(array.Length - howManyMoreToDiscard <= 1)
            {
                optionalDiscard = array.FirstOrDefault(c => !c.HasStickerEffect<StickerEffect_QueenBee>());
                return optionalDiscard != null;
            }
        }

        // Vehicles are offered as optional discards in the order Airplane, Taxi, FireEngine.
        if (TryGetCard<StickerEffect_Airplane>(array, out optionalDiscard) || TryGetCard<StickerEffect_Taxi>(array, out optionalDiscard) ||
                TryGetCard<StickerEffect_FireEngine>(array, out optionalDiscard))
            return true;

        return false;
    }

    protected override Card GetMandatoryDiscard(Game game, IEnumerable<Card> hand)
    {
        var array = hand.OrderBy(c => c.CardCost.Cost).ToArray();
        
        // The mandatory discard order starts with vehicles and ends with ChickenEgg. If none
        // match, the cheapest card is used.
        if (TryGetCard<StickerEffect_Airplane>(array, out Card card) || TryGetCard<StickerEffect_Taxi>(array, out card) ||
            TryGetCard<StickerEffect_FireEngine>(array, out card) || TryGetCard<StickerEffect_PoliceCar>(array, out card) ||
            TryGetCard<StickerEffect_PirateShip>(array, out card) || TryGetCard<StickerEffect_PirateHat>(array, out card) ||
             TryGetCard<StickerEffect_GiantCentipede>(array, out card) || TryGetCard<StickerEffect_Tulip>(array, out card) ||
             TryGetCard<StickerEffect_Cat>(array, out card) || TryGetCard<StickerEffect_Cockroach>(array, out card) ||
             TryGetCard<StickerEffect_SugarGlider>(array, out card) ||
             TryGetCard<StickerEffect_Pterodactylus>(array, out card) || TryGetCard<StickerEffect_Crown>(array, out card) ||
             TryGetCard<StickerEffect_ChickenEgg>(array, out card))
            return card;

        //otherwise first card is fine
        return array.FirstOrDefault();
    }

    public override CounterResource EvaluateCounterToRemove(Game game)
    {
        var opponentCounters = game.GetCounters(Counter.AreaFlags.Opponent);
        var globalCounters = game.GetCounters(Counter.AreaFlags.Global);
        var playerCounters = game.GetCounters(Counter.AreaFlags.Player);
        // Fav values are adjusted with Char2_AIAgent's helpers rather than this class's own
        // PlayerFavPotential. Opponent fav is reduced by detrimental effects and player fav is
        // increased by potential.
        int oppFav = game.GetFav(false) - Char2_AIAgent.NpcFavDetrimentalEffects(opponentCounters);
        int plrFav = game.GetFav(true) + Char2_AIAgent.PlayerFavPotential(playerCounters);
        // Only StegosaurCounter removal depends on this flag.
        bool oppDeservesFav = oppFav > plrFav;
        
        // The first match in this chain wins. DandelionCounter is taken early only at quantity 1
        // and is tried again later at any quantity. BugCounter qualifies only above 4.
        if (Char2_AIAgent.TryGetCounter<CatCounter>(opponentCounters, out CounterResource toRemove) ||
            Char2_AIAgent.TryGetCounter<CandyTaxCounter>(globalCounters, out toRemove) || Char2_AIAgent.TryGetCounter<NightCounter>(globalCounters, out toRemove) ||
            (oppDeservesFav && Char2_AIAgent.TryGetCounter<StegosaurCounter>(globalCounters, out toRemove)) ||
            Char2_AIAgent.TryGetCounter<PterodactylusCounter>(playerCounters, out toRemove) ||
            (Char2_AIAgent.TryGetCounter<DandelionCounter>(playerCounters, out toRemove) && toRemove.Quantity == 1) ||
            Char2_AIAgent.TryGetCounter<PoisonCounter>(opponentCounters, out toRemove) || Char2_AIAgent.TryGetCounter<PigeonCounter>(playerCounters, out toRemove) ||
            Char2_AIAgent.TryGetCounter<HenCounter>(playerCounters, out toRemove) || Char2_AIAgent.TryGetCounter<ChickenCounter>(playerCounters, out toRemove) ||
             Char2_AIAgent.TryGetCounter<ChickenEggCounter>(playerCounters, out toRemove) || Char2_AIAgent.TryGetCounter<QuestCounter>(playerCounters, out toRemove) ||
             Char2_AIAgent.TryGetCounter<TulipCounter>(playerCounters, out toRemove) || Char2_AIAgent.TryGetCounter<DandelionCounter>(playerCounters, out toRemove) ||
             Char2_AIAgent.TryGetCounter<ParrotCounter>(playerCounters, out toRemove) || Char2_AIAgent.TryGetCounter<CowboyHatCounter>(globalCounters, out toRemove) ||
             Char2_AIAgent.TryGetCounter<CoinCounter>(playerCounters, out toRemove) || Char2_AIAgent.TryGetCounter<WaterLilyCounter>(playerCounters, out toRemove) ||
             (Char2_AIAgent.TryGetCounter<BugCounter>(globalCounters, out toRemove) && toRemove.Quantity > 4) ||
             Char2_AIAgent.TryGetCounter<SnakeCounter>(playerCounters, out toRemove) || Char2_AIAgent.TryGetCounter<FishCounter>(globalCounters, out toRemove) ||
             Char2_AIAgent.TryGetCounter<MarigoldCounter>(playerCounters, out toRemove))
            return toRemove;

        // Fallback order: the first player counter that is not BaseBall or TennisBall, then the
        // first global counter, then the first opponent counter of type Poison, BaseBall or
        // TennisBall. Null is returned when none exist.
        foreach (var counter in playerCounters)
        {
            var resource = counter.CounterResource;
            if (resource is BaseBallCounter || resource is TennisBallCounter)
                continue;
            return counter.CounterResource;
        }

        foreach (var counter in globalCounters)
        {
            return counter.CounterResource;
        }

        foreach (var counter in opponentCounters)
        {
            var resource = counter.CounterResource;
            if (resource is PoisonCounter || resource is BaseBallCounter || resource is TennisBallCounter)
                return counter.CounterResource;
        }

        return null;
    }
}
