/*
 * Chooses moves for an NPC opponent built around princess, prince, candy and quest cards.
 * EvaluateCardToPlay keeps only affordable cards whose quest requirements are met and tries
 * TryGetCandyCard first. It then takes the first card that passes an inline list of exclusions and
 * shield thresholds, with Stegosaur and HappilyEverAfter as last resorts. Counter removal projects
 * both fav totals and picks the first match from an ordered list of counter types. Optional
 * discards never happen, and mandatory discards take the first card.
 */
using System.Collections.Generic;
using System.Linq;

public class Char6_AIAgent : AIAgent
{
    public override StartSelection EvaluateCardOrCandySelection(Game game, CardPile hand, int candyCount)
    {
	    // Princess is checked before Prince, so a hand of at most 3 cards holding both picks Card.
	    if (hand.Cards.Any(x => x.HasStickerEffect<StickerEffect_Princess>()) && hand.Cards.Count() <= 3)
	    {
		    return StartSelection.Card;
	    }

	    if (hand.Cards.Any(x => x.HasStickerEffect<StickerEffect_Prince>()) && hand.Cards.Count() <= 3)
	    {
		    return StartSelection.Candy;
	    }
	    
	    // Otherwise a card start needs at least 3 candy and no less than GetHandCost; 2 candy
	    // always picks Candy.
	    if (candyCount >= 3 && candyCount >= GetHandCost(hand))
	    {
		    return StartSelection.Card;
	    }
	    
        return StartSelection.Candy;
    }
    
    public bool TryGetCandyCard(List<Card> cards, int candyCount, Game game, out Card c)
    {
	    // QueenBee is tried first and needs more than 3 global bug counters, so 4 bugs qualify and
	    // 3 do not.
	    int foundBugs = game.GetCounterCountOfType<BugCounter>(Counter.AreaFlags.Global);
	    
	    if (TryFindCardWithStickerEffect<StickerEffect_QueenBee>(cards, out c) &&
	           c.CardCost.Cost <= candyCount &&
	           foundBugs > 3)
	    {
		    return true;
	    }
	    
	    // These candidates skip any allow test and only need to be affordable, tried in the order
	    // SugarGlider, ChocolateSlab, Cookie, Cake. Cake also needs the player's candy bar above
	    // candyCount + 1, so candyCount 2 needs 4 player candy. Every search writes c, so on false
	    // only the return value is meaningful.
	    if ((TryFindCardWithStickerEffect<StickerEffect_SugarGlider>(cards, out c) &&
	            (c.CardCost.Cost <= candyCount)) || 
	        (TryFindCardWithStickerEffect<StickerEffect_ChocolateSlab>(cards, out c) &&
	            (c.CardCost.Cost <= candyCount)) ||
	        (TryFindCardWithStickerEffect<StickerEffect_Cookie>(cards, out c) &&
	            (c.CardCost.Cost <= candyCount)) || 
	        (TryFindCardWithStickerEffect<StickerEffect_Cake>(cards, out c) &&
	            (c.CardCost.Cost <= candyCount &&
	             game.PlayerCandyBar.CandyCount > candyCount + 1)))
	    {
		    return true;
	    }

	    return false;
    }
    protected override bool TryGetOptionalDiscard(Game game, IEnumerable<Card> hand, int howManyMoreToDiscard, out Card optionalDiscard)
    {
	    // Never discards optionally.
	    optionalDiscard = null;
	    return false;
    }

    protected override Card GetMandatoryDiscard(Game game, IEnumerable<Card> hand)
    {
	    // Takes the first card in enumeration order; an empty hand yields null.
	    return hand.FirstOrDefault();
    }

    public override CounterResource EvaluateCounterToRemove(Game game)
    {
	    return EvaluateCounterToRemove_Char6(game);
    }
    
    public static CounterResource? EvaluateCounterToRemove_Char6(Game game)
    {
	    List<Counter> opponentAreaCounters = game.GetCounters(Counter.AreaFlags.Opponent);
	    List<Counter> globalAreaCounters = game.GetCounters(Counter.AreaFlags.Global);
	    List<Counter> playerAreaCounters = game.GetCounters(Counter.AreaFlags.Player);
	    
	    // Poison lowers the NPC side and flower counters raise the player side; Stegosaur is
	    // targeted only while the NPC still leads after that adjustment.
	    int favDifferenceNpc = game.GetFav(false) - NpcFavDetrimentalEffects(opponentAreaCounters);
	    int favDifferencePlayer = game.GetFav(true) + PlayerFavPotential(playerAreaCounters);
	    
	    bool npcIsGettingAFavWin = favDifferenceNpc > favDifferencePlayer;
	    
	    // First match wins. Compared with Char4, the hen, chicken, egg, pterodactylus and pigeon
	    // counters come before poison, and parrot moves after candy tax. A dandelion of exactly 1
	    // is still taken early.
	    if(TryGetCounter<CatCounter>(opponentAreaCounters, out CounterResource outCounter) ||
	       (npcIsGettingAFavWin && TryGetCounter<StegosaurCounter>(globalAreaCounters, out outCounter)) ||
	       (TryGetCounter<DandelionCounter>(playerAreaCounters, out outCounter) && 
	        outCounter.Quantity == 1) || 
	       TryGetCounter<HenCounter>(playerAreaCounters, out outCounter) || 
	       TryGetCounter<ChickenCounter>(playerAreaCounters, out outCounter) || 
	       TryGetCounter<ChickenEggCounter>(playerAreaCounters, out outCounter) || 
	       TryGetCounter<PterodactylusCounter>(playerAreaCounters, out outCounter) || 
	       TryGetCounter<PigeonCounter>(playerAreaCounters, out outCounter) ||
	       TryGetCounter<PoisonCounter>(opponentAreaCounters, out outCounter) || 
	       TryGetCounter<QuestCounter>(playerAreaCounters, out outCounter) || 
	       TryGetCounter<TulipCounter>(playerAreaCounters, out outCounter) || 
	       TryGetCounter<DandelionCounter>(playerAreaCounters, out outCounter) ||
	       TryGetCounter<CowboyHatCounter>(globalAreaCounters, out outCounter) || 
	       TryGetCounter<WaterLilyCounter>(playerAreaCounters, out outCounter) || 
	       TryGetCounter<SnakeCounter>(playerAreaCounters, out outCounter) ||
	       TryGetCounter<MarigoldCounter>(playerAreaCounters, out outCounter) || 
	       TryGetCounter<CandyTaxCounter>(globalAreaCounters, out outCounter) ||
	       TryGetCounter<ParrotCounter>(playerAreaCounters, out outCounter) ||
	       TryGetCounter<FishCounter>(globalAreaCounters, out outCounter) ||
	       TryGetCounter<BugCounter>(globalAreaCounters, out outCounter))
	    {
		    return outCounter;
	    }
	    
	    // Fallback: the first player-area counter other than a baseball or tennis ball, then the
	    // first global counter other than a day counter, else null.
	    foreach (var counter in playerAreaCounters)
	    {
		    CounterResource counterResource = counter.CounterResource;

		    if (counterResource is BaseBallCounter or TennisBallCounter)
		    {
			    continue;
		    }
		    
		    return counterResource;
	    }
	    
	    foreach (var counter in globalAreaCounters)
	    {
		    CounterResource counterResource = counter.CounterResource;

		    if (counterResource is DayCounter)
		    {
			    continue;
		    }
		    
		    return counterResource;
	    }

	    return null;
    }
    
    public override Card? EvaluateCardToPlay(Game game, CardPile hand, int candyCount, int cardsPlayed, bool tryPlayInOrder)
    {
        // Cards whose quest requirements fail are dropped up front, on top of the cost filter.
        List<Card> cards = hand.Cards.Where(
            c => c.CardCost.Cost <= candyCount && c.MeetsQuestRequirements(game)
        ).ToList();
        Card? foundCard = null;
	    
        if (cards.Count == 0) return null;
        if(cardsPlayed >= 20) return null;
        
        int favPlayer = game.GetFav();
        int favNpc = game.GetFav(false);
        bool npcIsInTheLead = favPlayer < favNpc;

        // Candy cards bypass the exclusion list below.
        if (TryGetCandyCard(cards, candyCount, game, out Card? candyCard)) return candyCard;
        
        foreach (var c in cards)
        {
	        // Takes the first card in list order that has a resolvable sticker, is not Dragon,
	        // Stegosaur or HappilyEverAfter, and meets the shield thresholds. Armadillo needs 3
	        // shield counters across all areas and Pangolin needs 6, with no allowance for shield
	        // stickers on the card. The NPC candy bar must also cover the cost.
	        if (c.GetAllStickers().ToArray().Any(s => s.Resource is IResolvable) &&
	            !c.HasStickerEffect<StickerEffect_Dragon>() &&
	            !c.HasStickerEffect<StickerEffect_Stegosaur>() &&
	            !c.HasStickerEffect<StickerEffect_HappilyEverAfter>() &&
	            (!c.HasStickerEffect<StickerEffect_Armadillo>() || game.GetCounterCountOfType<ShieldCounter>(Counter.AreaFlags.All) >= 3) &&
		        (!c.HasStickerEffect<StickerEffect_Pangolin>() || game.GetCounterCountOfType<ShieldCounter>(Counter.AreaFlags.All) >= 6) &&
	            game.NpcCandyBar.CandyCount >= c.CardCost.Cost)
	        {
		        foundCard = c;
		        break;
	        }
        }

        if (foundCard == null)
        {
	        // Stegosaur is played only when the player's fav is at least the NPC's.
	        // HappilyEverAfter is the final fallback and is played regardless of fav.
	        if (TryFindCardWithStickerEffect<StickerEffect_Stegosaur>(cards, out Card? card) && !npcIsInTheLead)
	        {
		        return card;
	        }

	        if (TryFindCardWithStickerEffect<StickerEffect_HappilyEverAfter>(cards, out card))
	        {
		        return card;
	        }
        }

        return foundCard;
    }
    
    public bool TryFindHoldableCardToPlay(List<Card> cards, out Card? foundCard)
    {
	    foreach (var card in cards)
	    {
		    // Returns the first holdable card that ShouldHoldCard releases, in list order.
		    if (IsHoldableCard(card) && !ShouldHoldCard(card))
		    {
			    foundCard = card;
			    return true;
		    }
	    }
	    
	    foundCard = null;
	    return false;
    }
    
    public bool IsHoldableCard(Card card)
    {
	    return card.GetStickers().Any(s => s.Sticker.Resource is IHoldable);
    }
    
    public bool ShouldHoldCard(Card card)
    {
	    if (IsHoldableCard(card))
	    {
		    // The release threshold here is 6, so an IncrementCount of 5 keeps the card and 6
		    // releases it.
		    if (card.GetStickers().FirstOrDefault(s => s.Sticker.Resource is IHoldable).Sticker.Resource is IHoldable h)
		    {
			    if (h.IncrementCount >= 6)
			    {
				    return false;
			    }
		    }

		    return true;
	    }

	    return false;
    }

    public static int NpcFavDetrimentalEffects(List<Counter> opponentAreaCounters)
    {
	    // Only the first poison counter's quantity lowers the NPC projection; an empty list gives
	    // 0.
	    if (opponentAreaCounters.Count <= 0) return 0;
	    
	    int favOffset = 0;
	    
	    //poison counter
	    Counter poisonCounter = opponentAreaCounters.FirstOrDefault(c => c.CounterResource is PoisonCounter);
	    if(poisonCounter != null) favOffset += poisonCounter.Quantity;
	    
	    return favOffset;
    }

    public static int PlayerFavPotential(List<Counter> playerCounters)
    {
	    if (playerCounters.Count <= 0) return 0;

	    int favOffset = 0;
	    
	    //marigold
	    Counter marigoldCounter = playerCounters.FirstOrDefault(c => c.CounterResource is MarigoldCounter);
	    // Marigold and tulip count their quantities, and dandelion adds a flat 12 from quantity 3
	    // up; for example, tulip 2 and dandelion 4 give 14.
	    if(marigoldCounter != null) favOffset += marigoldCounter.Quantity;
	    
	    //tulip
	    Counter tulipCounter = playerCounters.FirstOrDefault(c => c.CounterResource is TulipCounter);
	    if(tulipCounter != null) favOffset += tulipCounter.Quantity;
	    
	    //dandelion
	    Counter dandelionCounter = playerCounters.FirstOrDefault(c => c.CounterResource is DandelionCounter);
	    if (dandelionCounter != null && dandelionCounter.Quantity >= 3) favOffset += 12;
	    
	    return favOffset;
    }

    public static bool TryGetCounter<T>(List<Counter> counters, out CounterResource counter) where T : CounterResource
    {
	    counter = null;
	    // Returns the first counter whose resource is a T or a subclass of it; out stays null when
	    // nothing matches.
	    Counter firstCounter = counters.FirstOrDefault(c => c.CounterResource is T);
	    if (firstCounter != null)
	    {
		    counter = firstCounter.CounterResource;
	    }

	    return firstCounter != null;
    }
}
