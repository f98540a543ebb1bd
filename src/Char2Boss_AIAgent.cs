/*
 * Boss-side agent built around the global fish and bug counters. Card play first spends on
 * QueenBee once bugs reach 4. It then weighs fish generators (Whale, MolaMola) against finishers
 * (Cockroach, Raccoon, Cat, Shark, FishingRod) through paired helpers that ask whether the candy
 * left after one play still pays for a card of the other group. Shark and FishingRod stay out of
 * that weighing until the fish counter passes 50. Counter removal is a local variant of the Char2
 * routine that reuses Char2_AIAgent's static helpers.
 */
using System.Linq;
using System.Collections.Generic;

public class Char2Boss_AIAgent : AIAgent
{
    public override StartSelection EvaluateCardOrCandySelection(Game game, CardPile cards, int candyCount)
    {
        int count = cards.Cards.Count();
        // The count check keeps GetLowestCardCost from being asked about an empty hand. With cards
        // in hand, candy of exactly the lowest cost plus one takes Candy.
        if (count > 0 && GetLowestCardCost(cards) + 1 == candyCount)
        {
            return StartSelection.Candy;
        }
        // With four or more cards, a hand total above current candy and no Sushi card in hand,
        // candy is taken as well.
        if (count > 3 && GetHandCost(cards) > candyCount && !TryGetCard<StickerEffect_Sushi>(cards.Cards, out var character))
        {
            return StartSelection.Candy;
        }
        return StartSelection.Card;
    }

    public override Card EvaluateCardToPlay(Game game, CardPile cards, int candyCount, int cardsPlayed, bool tryPlayInOrder)
    {
        // Materialised once because the helpers below filter and count it repeatedly.
        var cardsArray = cards.Cards.ToArray();
        int fishCounter = game.GetCounterCountOfType<FishCounter>(Counter.AreaFlags.Global);
        int bugCounter = game.GetCounterCountOfType<BugCounter>(Counter.AreaFlags.Global);

        // QueenBee comes ahead of every other rule once at least 4 bug counters exist globally.
        if (bugCounter >= 4 && TryGetCard<StickerEffect_QueenBee>(cardsArray, candyCount, out var card))
        {
            return card;
        }
        // Counts the player's hand plus play queue. Cockroach only counts as a finisher when this
        // is above zero.
        int opponentCardCount = game.GetPlayerHandAndPlayQueueCards().Count();

        // At 50 fish or fewer, Shark and FishingRod are dropped from this array. The generation
        // check then neither treats them as finishers nor counts them toward the single-card case.
        var fishGenCards = fishCounter > 50 ? cardsArray : cardsArray.Where(c => !c.HasStickerEffect<StickerEffect_Shark>() && !c.HasStickerEffect<StickerEffect_FishingRod>()).ToArray();
        // Whale is tried before MolaMola, and each is played only if TryGetFishGeneration approves
        // it.
        if (TryGetFishGeneration<StickerEffect_Whale>(fishGenCards, candyCount, bugCounter, opponentCardCount, out card)
         || TryGetFishGeneration<StickerEffect_MolaMola>(fishGenCards, candyCount, bugCounter, opponentCardCount, out card))
        {
            return card;
        }

        var playerFav = game.GetFav(true);
        var npcFav = game.GetFav(false);

        // Ship needs the player's fav to lead by more than 50, more than 10 fish, and an
        // IncrementCount above 5 on the Ship sticker's resource, which is cast to IHoldable.
        if (playerFav - npcFav > 50 && fishCounter > 10 && TryGetCard<StickerEffect_Ship>(cardsArray, candyCount, out card) &&
        ((IHoldable)card.GetStickerByStickerEffectType<StickerEffect_Ship>().Resource).IncrementCount > 5)
        {
            return card;
        }

        //If we are available to build, build in the following order.
        if (opponentCardCount > 0 && TryGetFinisher<StickerEffect_Cockroach>(cardsArray, candyCount, bugCounter, opponentCardCount, out card) ||
            TryGetFinisher<StickerEffect_Raccoon>(cardsArray, candyCount, bugCounter, opponentCardCount, out card) ||
            TryGetFinisher<StickerEffect_Cat>(cardsArray, candyCount, bugCounter, opponentCardCount, out card) ||
            fishCounter > 50 && TryGetFinisher<StickerEffect_Shark>(cardsArray, candyCount, bugCounter, opponentCardCount, out card) ||
            fishCounter > 50 && TryGetFinisher<StickerEffect_FishingRod>(cardsArray, candyCount, bugCounter, opponentCardCount, out card))
        {
            // In the condition above, the opponentCardCount guard covers only the Cockroach term
            // and each fishCounter guard covers only its own term. Raccoon and Cat are therefore
            // tried regardless of opponent cards.
            return card;
        }

        // Null when no rule yields a card.
        return null;
    }

    /// <summary>
    /// A finisher is played when it is the only card, or when the candy left after paying for it
    /// cannot buy any Whale or MolaMola in the hand. Example: 6 candy, a finisher costing 2 and a
    /// Whale costing 4 leave 4 candy, enough for the Whale, so this returns false and the finisher
    /// waits. The out card stays set even when false is returned.
    /// </summary>
    private bool TryGetFinisher<T>(Card[] cards, int candyCount, int bugs, int opponentCards, out Card card) where T : StickerEffectResource
    {
        return TryGetCard<T>(cards, candyCount, out card) &&
        (cards.Length == 1 || !CanPayForFishGeneration(candyCount - card.CardCost.Cost, bugs, opponentCards, cards));
    }

    /// <summary>
    /// A generator is played when it is the only card, when no finisher is in hand, or when the
    /// candy left still buys a finisher. Example: 5 candy, a Whale costing 3 and a Cat costing 2
    /// leave 2 candy, so the Whale goes first. For finishers both checks see, a generator leads
    /// when both cards fit, and a finisher leads when only one does.
    /// </summary>
    private bool TryGetFishGeneration<T>(Card[] cards, int candyCount, int bugs, int opponentCards, out Card card) where T : StickerEffectResource
    {
        return TryGetCard<T>(cards, candyCount, out card) &&
        (cards.Length == 1 || !HasAFinisher(opponentCards, cards) || CanPayForFinisher(candyCount - card.CardCost.Cost, opponentCards, cards));
    }

    private bool CanPayForFishGeneration(int candyCount, int bugs, int opponentCards, Card[] cards)
    {
        // Only the fish generators this agent plays (Whale and MolaMola) are counted.
        return cards.Where(c => c.HasStickerEffect<StickerEffect_Whale>()
        || c.HasStickerEffect<StickerEffect_MolaMola>()).Any(c => c.CardCost.Cost <= candyCount);
    }

    /// <summary>
    /// Cockroach counts here only when the opponent holds cards, matching its gate in
    /// EvaluateCardToPlay.
    /// </summary>
    private bool CanPayForFinisher(int candyCount, int opponentCards, Card[] cards)
    {
        return cards.Where(c => c.HasStickerEffect<StickerEffect_Raccoon>()
        || c.HasStickerEffect<StickerEffect_Cat>()
        || (opponentCards > 0 && c.HasStickerEffect<StickerEffect_Cockroach>())
        || c.HasStickerEffect<StickerEffect_Shark>()
        || c.HasStickerEffect<StickerEffect_FishingRod>()).Any(c => c.CardCost.Cost <= candyCount);
    }

    /// <summary>
    /// Same finisher set as CanPayForFinisher, without the cost check.
    /// </summary>
    private bool HasAFinisher(int opponentCards, Card[] cards)
    {
        return cards.Any(c => (c.HasStickerEffect<StickerEffect_Raccoon>()
        || c.HasStickerEffect<StickerEffect_Cat>()
        || (opponentCards > 0 && c.HasStickerEffect<StickerEffect_Cockroach>())
        || c.HasStickerEffect<StickerEffect_Shark>()
        || c.HasStickerEffect<StickerEffect_FishingRod>()));
    }

    /// <summary>
    /// Never discards optionally.
    /// </summary>
    protected override bool TryGetOptionalDiscard(Game game, IEnumerable<Card> hand, int howManyMoreToDiscard, out Card optionalDiscard)
    {
        optionalDiscard = null;

        return false;
    }

    protected override Card GetMandatoryDiscard(Game game, IEnumerable<Card> hand)
    {
        // Sorted by ascending cost so the fallback below yields the cheapest card.
        var cardArr = hand.OrderBy(c => c.CardCost.Cost).ToArray();

        // Discard priority by effect, from Whale through Ship; the first effect found decides.
        if (
            (TryGetCard<StickerEffect_Whale>(cardArr, out var card)
            || TryGetCard<StickerEffect_WaterLily>(cardArr, out card)
            || TryGetCard<StickerEffect_Penguin>(cardArr, out card)
            || TryGetCard<StickerEffect_Cockroach>(cardArr, out card)
            || TryGetCard<StickerEffect_Cat>(cardArr, out card)
            || TryGetCard<StickerEffect_Raccoon>(cardArr, out card)
            || TryGetCard<StickerEffect_FishingRod>(cardArr, out card)
            || TryGetCard<StickerEffect_Shark>(cardArr, out card)
            || TryGetCard<StickerEffect_QueenBee>(cardArr, out card)
            || TryGetCard<StickerEffect_Ship>(cardArr, out card))
        )
        {
            return card;
        }

        return cardArr.FirstOrDefault();
    }

    public override CounterResource EvaluateCounterToRemove(Game game)
    {
        var npcCounters = game.GetCounters(Counter.AreaFlags.Opponent);
        var globalCounters = game.GetCounters(Counter.AreaFlags.Global);
        var playerCounters = game.GetCounters(Counter.AreaFlags.Player);

        // Worked example for npcWillWin: npc fav 40 with 5 poison gives 35, and player fav 30 with
        // marigold 2 and tulip 1 gives 33. Since 35 > 33, the Stegosaur rule below can apply.
        var favHappinessOld = game.GetFav(false) - Char2_AIAgent.NpcFavDetrimentalEffects(npcCounters);
        var favHappiness = game.GetFav(true) + Char2_AIAgent.PlayerFavPotential(playerCounters);
        var npcWillWin = favHappinessOld > favHappiness;

        // Unlike EvaluateCounterToRemove_Char2, this list has no CandyTax, Bug or Fish entries.
        // Dandelion first qualifies only at a quantity of exactly 1, then again later at any
        // quantity. A failed first check still leaves counter set, but the next successful call
        // overwrites it.
        if (Char2_AIAgent.TryGetCounter<CatCounter>(npcCounters, out var counter)
            || (npcWillWin && Char2_AIAgent.TryGetCounter<StegosaurCounter>(globalCounters, out counter))
            || Char2_AIAgent.TryGetCounter<PterodactylusCounter>(playerCounters, out counter)
            || (Char2_AIAgent.TryGetCounter<DandelionCounter>(playerCounters, out counter) && counter.Quantity == 1)
            || Char2_AIAgent.TryGetCounter<PoisonCounter>(npcCounters, out counter)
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
            || Char2_AIAgent.TryGetCounter<MarigoldCounter>(playerCounters, out counter))
        {
            return counter;
        }

        // Fallback order: the first player counter that is not a baseball or tennis ball, then the
        // first global counter that is not Day, Fish or Snowflake, then the first npc-area
        // counter, else null.
        foreach (var c in playerCounters)
        {

            if (c.CounterResource is BaseBallCounter || c.CounterResource is TennisBallCounter) continue;
            counter = c.CounterResource;
            return counter;
        }

        foreach (var c in globalCounters)
        {
            if (c.CounterResource is DayCounter || c.CounterResource is FishCounter || c.CounterResource is SnowflakeCounter) continue;
            counter = c.CounterResource;
            return counter;
        }

        var counterEntity = npcCounters.FirstOrDefault();

        if (counterEntity == null) return null;

        var npcCounter = counterEntity.CounterResource;

        return npcCounter;
    }
}
