/*
 * Spends by total hand cost, holds back Night cards until the draw pile runs low, and otherwise
 * plays the most expensive affordable card. Its static members form the counter-removal logic used
 * by the other agents. EvaluateCounterToRemove_Char2 judges whether the npc is ahead using
 * NpcFavDetrimentalEffects and PlayerFavPotential, then walks a fixed counter priority with
 * TryGetCounter before falling back area by area.
 */
using System.Linq;
using System.Collections.Generic;
using Godot;

public class Char2_AIAgent : AIAgent
{
    public override StartSelection EvaluateCardOrCandySelection(Game game, CardPile cards, int candyCount)
    {
        var handcost = GetHandCost(cards);

        // Mathf.Max(0, handcost - candyCount) <= 0 holds exactly when handcost <= candyCount. This
        // branch takes Card when the hand is affordable and no Night counters exist anywhere.
        if (Mathf.Max(0, handcost - candyCount) <= 0 && game.GetCounterCountOfType<NightCounter>(Counter.AreaFlags.All) <= 0) return StartSelection.Card;

        // An affordable hand with Night counters also ends at Card below. Only a hand costing more
        // than current candy takes Candy, e.g. cost 6 with 4 candy.
        if (handcost > candyCount) return StartSelection.Candy;

        return StartSelection.Card;
    }

    public override Card EvaluateCardToPlay(Game game, CardPile pile, int candyCount, int cardsPlayed, bool tryPlayInOrder)
    {
        // Returns null early when even the cheapest card costs more than current candy.
        var lowestCardCost = GetLowestCardCost(pile);
        if (lowestCardCost > candyCount) return null;

        // With fewer than 3 cards left to draw, an affordable Night card comes first.
        if (game.NPCDraw.Cards.Count() < 3)
        {
            var nightCard = pile.Cards.FirstOrDefault(c => c.HasStickerEffect<StickerEffect_Night>());
            if (nightCard != null && nightCard.CardCost.Cost <= candyCount) return nightCard;
        }

        // Only the first Mouse in hand is checked. If it costs too much, other Mouse cards can
        // still be picked by the loop below.
        var mouseCard = pile.Cards.FirstOrDefault(c => c.HasStickerEffect<StickerEffect_Mouse>());
        if (mouseCard != null && mouseCard.CardCost.Cost <= candyCount) return mouseCard;

        // Counted before filtering, so Night cards count toward the Moustache rule.
        var count = pile.Cards.Count();

        // The most expensive affordable non-Night card wins, but Moustache is skipped unless it is
        // the only card.
        foreach (var card in pile.Cards.Where(c => !c.HasStickerEffect<StickerEffect_Night>()).OrderByDescending(c => c.CardCost.Cost))
        {
            if (card.CardCost.Cost <= candyCount)
            {
                if (count <= 1 || !card.HasStickerEffect<StickerEffect_Moustache>()) return card;
            }
        }
        return null;
    }

    protected override bool TryGetOptionalDiscard(Game game, IEnumerable<Card> hand, int howManyMoreToDiscard, out Card optionalDiscard)
    {
        // Any Night card is offered as an optional discard; returns false when there is none.
        optionalDiscard = hand.FirstOrDefault(c => c.HasStickerEffect<StickerEffect_Night>());
        return optionalDiscard != null;
    }

    protected override Card GetMandatoryDiscard(Game game, IEnumerable<Card> hand)
    {
        // Discards the cheapest card that lacks Mouse. If every card has Mouse, it discards the
        // first card, or returns null for an empty hand.
        foreach (var c in hand.OrderBy(c => c.CardCost.Cost))
        {
            if (c.HasStickerEffect<StickerEffect_Mouse>()) continue;
            return c;
        }

        return hand.FirstOrDefault();
    }

    public override CounterResource EvaluateCounterToRemove(Game game)
    {
        return EvaluateCounterToRemove_Char2(game);
    }

    public static CounterResource EvaluateCounterToRemove_Char2(Game game)
    {
        var npcCounters = game.GetCounters(Counter.AreaFlags.Opponent);
        var globalCounters = game.GetCounters(Counter.AreaFlags.Global);
        var playerCounters = game.GetCounters(Counter.AreaFlags.Player);

        // The npc is judged to win when its fav minus poison in its area beats the player's fav
        // plus PlayerFavPotential.
        var favHappinessOld = game.GetFav(false) - NpcFavDetrimentalEffects(npcCounters);
        var favHappiness = game.GetFav(true) + PlayerFavPotential(playerCounters);
        var npcWillWin = favHappinessOld > favHappiness;

        // The first match in this order wins. The Stegosaur rule needs npcWillWin, and Dandelion
        // is taken early only at quantity 1, later at any quantity.
        if (TryGetCounter<CatCounter>(npcCounters, out var counter)
            || TryGetCounter<CandyTaxCounter>(globalCounters, out counter)
            || (npcWillWin && TryGetCounter<StegosaurCounter>(globalCounters, out counter))
            || TryGetCounter<PterodactylusCounter>(playerCounters, out counter)
            || (TryGetCounter<DandelionCounter>(playerCounters, out counter) && counter.Quantity == 1)
            || TryGetCounter<PoisonCounter>(npcCounters, out counter)
            || TryGetCounter<PigeonCounter>(playerCounters, out counter)
            || TryGetCounter<HenCounter>(playerCounters, out counter)
            || TryGetCounter<ChickenCounter>(playerCounters, out counter)
            || TryGetCounter<ChickenEggCounter>(playerCounters, out counter)
            || TryGetCounter<QuestCounter>(playerCounters, out counter)
            || TryGetCounter<TulipCounter>(playerCounters, out counter)
            || TryGetCounter<DandelionCounter>(playerCounters, out counter)
            || TryGetCounter<ParrotCounter>(playerCounters, out counter)
            || TryGetCounter<CowboyHatCounter>(globalCounters, out counter)
            || TryGetCounter<CoinCounter>(playerCounters, out counter)
            || TryGetCounter<WaterLilyCounter>(playerCounters, out counter)
            || TryGetCounter<BugCounter>(globalCounters, out counter)
            || TryGetCounter<SnakeCounter>(playerCounters, out counter)
            || TryGetCounter<FishCounter>(globalCounters, out counter)
            || TryGetCounter<MarigoldCounter>(playerCounters, out counter))
        {
            return counter;
        }

        // Fallbacks: the first player counter other than baseball or tennis ball, then the first
        // global counter other than Night or Day, then the first npc-area counter, else null.
        foreach (var c in playerCounters)
        {

            if (c.CounterResource is BaseBallCounter || c.CounterResource is TennisBallCounter) continue;
            counter = c.CounterResource;
            return counter;
        }

        foreach (var c in globalCounters)
        {
            if (c.CounterResource is NightCounter || c.CounterResource is DayCounter) continue;
            counter = c.CounterResource;
            return counter;
        }

        var counterEntity = npcCounters.FirstOrDefault();

        if (counterEntity == null) return null;

        var npcCounter = counterEntity.CounterResource;

        return npcCounter;

    }

    /// <summary>
    /// Adds the quantity of the first Poison entry only, and returns 0 for an empty list or when
    /// there is no Poison.
    /// </summary>
    public static int NpcFavDetrimentalEffects(List<Counter> opponentAreaCounters)
    {
        if (opponentAreaCounters.Count <= 0) return 0;

        var result = 0;

        var poisonCounter = opponentAreaCounters.FirstOrDefault(c => c.CounterResource is PoisonCounter);

        if (poisonCounter != null)
        {
            result += poisonCounter.Quantity;
        }

        return result;
    }

    /// <summary>
    /// Sums Marigold and Tulip quantities and adds a flat 12 once Dandelion reaches 3. Example:
    /// Marigold 2, Tulip 3 and Dandelion 4 give 2 + 3 + 12 = 17, while Dandelion 2 would give 5.
    /// </summary>
    public static int PlayerFavPotential(List<Counter> playerCounters)
    {
        if (playerCounters.Count <= 0) return 0;

        var result = 0;

        var marigoldCounter = playerCounters.FirstOrDefault(c => c.CounterResource is MarigoldCounter);

        if (marigoldCounter != null)
        {
            result += marigoldCounter.Quantity;
        }

        var tulipCounter = playerCounters.FirstOrDefault(c => c.CounterResource is TulipCounter);

        if (tulipCounter != null)
        {
            result += tulipCounter.Quantity;
        }

        var dandelionCounter = playerCounters.FirstOrDefault(c => c.CounterResource is DandelionCounter);

        if (dandelionCounter != null && dandelionCounter.Quantity >= 3)
        {
            result += 12;
        }

        return result;
    }

    /// <summary>
    /// Gives the resource of the first counter whose resource is a T. When none matches, counter is
    /// null and false is returned.
    /// </summary>
    public static bool TryGetCounter<T>(List<Counter> counters, out CounterResource counter) where T : CounterResource
    {
        counter = null;
        var c = counters.FirstOrDefault(c => c.CounterResource is T);
        if (c != null)
        {
            counter = c.CounterResource;
        }

        return c != null;
    }
}
