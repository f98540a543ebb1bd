/*
 * Chooses moves for an NPC opponent: whether to start with a card or candy, which affordable card
 * to play, which counter to remove and which card to discard. EvaluateCardToPlay filters the hand
 * by cost, then walks a fixed ladder of special cases before falling back to a card that
 * IsAllowedToPlayCard accepts. TryGetCandyCard and TryFindHoldableCardToPlay feed that ladder, and
 * ShouldHoldCard is used by both the ladder and the allow check. Counter removal projects both fav
 * totals through NpcFavDetrimentalEffects and PlayerFavPotential, then picks the first match from
 * a long ordered list of counter types.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class Char4_AIAgent : AIAgent
{
    public override StartSelection EvaluateCardOrCandySelection(Game game, CardPile hand, int candyCount)
    {
	    // A card start needs at least 3 candy and no less than what GetHandCost returns for the
	    // hand. For example, 4 candy against a cost of 3 picks Card, while 2 candy picks Candy
	    // whatever the cost.
	    if (candyCount >= 3 && candyCount >= GetHandCost(hand))
	    {
		    return StartSelection.Card;
	    }
	    
        return StartSelection.Candy;
    }
    
    public bool TryGetCandyCard(List<Card> cards, int candyCount, Game game, out Card c)
    {
	    // Effects are tried in the order SugarGlider, ChocolateSlab, Cookie, QueenBee, Cake, and
	    // the || chain stops at the first that passes. Only the single card found per effect is
	    // tested, so a second card with the same effect is never considered. Cake also needs the
	    // player's candy bar above candyCount + 1, so with candyCount 3 it needs at least 5 player
	    // candy. Every search writes c, so on false only the return value is meaningful.
	    if ((TryFindCardWithStickerEffect<StickerEffect_SugarGlider>(cards, out c) &&
	            (c.CardCost.Cost <= candyCount && 
	             IsAllowedToPlayCard(c, game, candyCount))) || 
	        (TryFindCardWithStickerEffect<StickerEffect_ChocolateSlab>(cards, out c) &&
	            (c.CardCost.Cost <= candyCount && 
	             IsAllowedToPlayCard(c, game, candyCount))) ||
	        (TryFindCardWithStickerEffect<StickerEffect_Cookie>(cards, out c) &&
	            (c.CardCost.Cost <= candyCount && 
	             IsAllowedToPlayCard(c, game, candyCount))) || 
	        (TryFindCardWithStickerEffect<StickerEffect_QueenBee>(cards, out c) &&
	            (c.CardCost.Cost <= candyCount && 
	             IsAllowedToPlayCard(c, game, candyCount))) || 
	        (TryFindCardWithStickerEffect<StickerEffect_Cake>(cards, out c) &&
	            (c.CardCost.Cost <= candyCount && game.PlayerCandyBar.CandyCount > candyCount + 1 && 
	             IsAllowedToPlayCard(c, game, candyCount))))
	    {
		    return true;
	    }

	    return false;
    }

    protected override bool TryGetOptionalDiscard(Game game, IEnumerable<Card> hand, int howManyMoreToDiscard, out Card optionalDiscard)
    {
	    // This agent never discards optionally.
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
	    // Delegates to the static variant, whose nullable result passes straight through, so null
	    // comes back when no counter qualifies.
	    return EvaluateCounterToRemove_Char4(game);
    }

    public static CounterResource? EvaluateCounterToRemove_Char4(Game game)
    {
	    List<Counter> opponentAreaCounters = game.GetCounters(Counter.AreaFlags.Opponent);
	    List<Counter> globalAreaCounters = game.GetCounters(Counter.AreaFlags.Global);
	    List<Counter> playerAreaCounters = game.GetCounters(Counter.AreaFlags.Player);
	    
	    // NPC fav is lowered by its pending poison and player fav is raised by its flower
	    // potential. For example, NPC fav 10 with 3 poison gives 7 and player fav 5 with marigold
	    // 2 gives 7; since 7 is not greater than 7, the Stegosaur branch is skipped.
	    int favDifferenceNpc = game.GetFav(false) - NpcFavDetrimentalEffects(opponentAreaCounters);
	    int favDifferencePlayer = game.GetFav(true) + PlayerFavPotential(playerAreaCounters);
	    
	    bool npcIsGettingAFavWin = favDifferenceNpc > favDifferencePlayer;
	    
	    // The || chain short-circuits, so position in the list is priority and outCounter holds
	    // the first match. Dandelion appears twice: a player-area dandelion with quantity exactly
	    // 1 is taken early, while any other quantity only qualifies further down, after Quest and
	    // Tulip. Stegosaur is considered only while the NPC is projected to win on fav.
	    if(TryGetCounter<CatCounter>(opponentAreaCounters, out CounterResource outCounter) ||
	       (npcIsGettingAFavWin && TryGetCounter<StegosaurCounter>(globalAreaCounters, out outCounter)) ||
	       (TryGetCounter<DandelionCounter>(playerAreaCounters, out outCounter) && 
	        outCounter.Quantity == 1) || 
	       TryGetCounter<PoisonCounter>(opponentAreaCounters, out outCounter) || 
	       TryGetCounter<PigeonCounter>(playerAreaCounters, out outCounter) ||
	       TryGetCounter<HenCounter>(playerAreaCounters, out outCounter) || 
	       TryGetCounter<ChickenCounter>(playerAreaCounters, out outCounter) || 
	       TryGetCounter<ChickenEggCounter>(playerAreaCounters, out outCounter) || 
	       TryGetCounter<QuestCounter>(playerAreaCounters, out outCounter) || 
	       TryGetCounter<TulipCounter>(playerAreaCounters, out outCounter) || 
	       TryGetCounter<DandelionCounter>(playerAreaCounters, out outCounter) ||
	       TryGetCounter<ParrotCounter>(playerAreaCounters, out outCounter) || 
	       TryGetCounter<CowboyHatCounter>(globalAreaCounters, out outCounter) || 
	       TryGetCounter<WaterLilyCounter>(playerAreaCounters, out outCounter) || 
	       TryGetCounter<SnakeCounter>(playerAreaCounters, out outCounter) ||
	       TryGetCounter<PterodactylusCounter>(playerAreaCounters, out outCounter) || 
	       TryGetCounter<MarigoldCounter>(playerAreaCounters, out outCounter) || 
	       TryGetCounter<CandyTaxCounter>(globalAreaCounters, out outCounter) ||
	       TryGetCounter<FishCounter>(globalAreaCounters, out outCounter) ||
	       TryGetCounter<BugCounter>(globalAreaCounters, out outCounter))
	    {
		    return outCounter;
	    }
	    
	    // Fallback when no listed type matched: the first player-area counter that is not a
	    // baseball or tennis ball, then the first global counter that is not a day counter, else
	    // null.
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
        // Every branch below works only on cards the current candy can pay for. The CandyFloss
        // hand-size test reads hand.Cards instead, so unaffordable cards count towards it.
        List<Card> cards = hand.Cards.Where(c => c.CardCost.Cost <= candyCount).ToList();
        Card? foundCard = null;
	    
        if (cards.Count == 0) return null;
        // Once cardsPlayed reaches 20, the agent stops choosing cards.
        if(cardsPlayed >= 20) return null;
        
        int favPlayer = game.GetFav();
        int favNpc = game.GetFav(false);
        bool npcIsInTheLead = favPlayer < favNpc;
        
        // With a cat counter in the opponent area, an empty card from TryFindEmptyCard takes
        // precedence over every other choice.
        if (game.GetCounterCountOfType<CatCounter>(Counter.AreaFlags.Opponent) > 0)
        {
	        if (TryFindEmptyCard(cards, out Card? emptyCard)) return emptyCard;
        }

        if (TryGetCandyCard(cards, candyCount, game, out Card? candyCard)) return candyCard;

        // Only the first branch that finds a card sets card. If IsAllowedToPlayCard then rejects
        // it, the remaining branches of this group are not tried and control falls through to the
        // fish checks.
        if ((TryFindCardWithStickerEffect<StickerEffect_CandyFloss>(cards, out Card? card) && hand.Cards.Count() > 4) ||
	        TryFindCardWithStickerEffect<StickerEffect_Cat>(cards, out card) ||
            TryFindHoldableCardToPlay(cards, out card) ||
	        TryFindCardWithStickerEffect<StickerEffect_Mouse>(cards, out card))
        {
	        // IsAllowedToPlayCard refuses CandyFloss, so a card picked through that branch is never
	        // returned here.
	        if (IsAllowedToPlayCard(card, game, candyCount)) return card;
        }

        // FishingRod at 10 or more global fish and Otter at 3 or more are returned without
        // IsAllowedToPlayCard. With 10 fish and no FishingRod card, Otter still qualifies.
        int fishCounters = game.GetCounterCountOfType<FishCounter>(Counter.AreaFlags.Global);
        if(fishCounters >= 10 && TryFindCardWithStickerEffect<StickerEffect_FishingRod>(cards, out Card? fishRodCard)) return fishRodCard;
        if(fishCounters >= 3 && TryFindCardWithStickerEffect<StickerEffect_Otter>(cards, out Card? otterCard)) return otterCard;
        
        // There is no break, so foundCard ends as the last allowed card in list order rather than
        // the first.
        foreach (var c in cards)
        {
            if (IsAllowedToPlayCard(c, game, candyCount))
            {
                foundCard = c;
            }
        }

        if (foundCard == null)
        {
	        // IsAllowedToPlayCard always refuses Stegosaur, so it is played only here: when
	        // nothing else qualified and the player's fav is at least the NPC's.
	        if (TryFindCardWithStickerEffect<StickerEffect_Stegosaur>(cards, out card) && !npcIsInTheLead)
	        {
		        return card;
	        }
        }

        return foundCard;
    }
    
    public bool IsAllowedToPlayCard(Card card, Game game, int candyCount)
    {
	    // The stickers are materialised once because several checks below enumerate them. The
	    // first check guarantees at least one sticker, so the later All tests can never pass
	    // vacuously on an empty array.
	    Sticker[] stickers = card.GetAllStickers().ToArray();
	    
	    // If card has no effect
	    if (!stickers.Any(s => s.Resource is IResolvable))
	    {
		    return false;
	    }
	    if (card.HasStickerEffect<StickerEffect_Dragon>())
	    {
		    return false;
	    }
	    if (card.HasStickerEffect<StickerEffect_Stegosaur>())
	    {
		    return false;
	    }
	    if (card.HasStickerEffect<StickerEffect_CandyFloss>())
	    {
		    return false;
	    }
	    
	    List<Type> shieldEffects = new List<Type>()
	    {
	        typeof(StickerEffect_Shield),
	        typeof(StickerEffect_Turtle),
	        typeof(StickerEffect_Shell),
	        typeof(StickerEffect_Knight),
	        typeof(StickerEffect_Cerberus)
	    };

	    // Holdable cards still building up stay in hand; ShouldHoldCard sets the release
	    // threshold.
	    if(ShouldHoldCard(card))
	    {
		    return false;
	    }
	    
	    if (card.HasStickerEffect<StickerEffect_Armadillo>())
	    {
		    // With fewer than 3 shield counters across all areas, Armadillo is playable only if
		    // the card also carries one of the shield effects with a lower Priority value than the
		    // Armadillo sticker. From 3 counters upward it is unrestricted.
		    if (game.GetCounterCountOfType<ShieldCounter>(Counter.AreaFlags.All) < 3)
		    {
			    Card.StickerData armadilloSticker = card.GetStickers().First(s => s.Sticker.Resource is StickerEffect_Armadillo);
			    bool hasShields = card.GetStickers().Where(s => shieldEffects.Contains(s.Sticker.Resource.GetType())).Any(s => s.Priority < armadilloSticker.Priority);
			    if (!hasShields)
			    {
				    return false;
			    }
		    }
	    }
	    
	    if (card.HasStickerEffect<StickerEffect_Pangolin>())
	    {
		    // Same rule as Armadillo, with the same threshold of 3 shield counters.
		    if (game.GetCounterCountOfType<ShieldCounter>(Counter.AreaFlags.All) < 3)
		    {
			    Card.StickerData pangolinSticker = card.GetStickers().First(s => s.Sticker.Resource is StickerEffect_Pangolin);
			    bool hasShields = card.GetStickers().Where(s => shieldEffects.Contains(s.Sticker.Resource.GetType())).Any(s => s.Priority < pangolinSticker.Priority);
			    if (!hasShields)
			    {
				    return false;
			    }
		    }
	    }
	    
	    // Candy not enough
	    if(card.HasStickerEffect<StickerEffect_Cake>() && game.PlayerCandyBar.CandyCount < candyCount + 1)
	    {
		    return false;
	    }
	    
	    // This test and the fever test fire only when every sticker carries the tag. A usecounters
	    // card needs some counter in play, and a fever card is refused while the player's fav
	    // exceeds the NPC's.
	    if(stickers.All(s => s.Resource.Tags.Contains("usecounters")) && game.GetCounters().Count() <= 0)
	    {
		    return false;
	    }
	    
	    if(stickers.All(s => s.Resource.Tags.Contains("fever")) && game.GetFav() > game.GetFav(false))
	    {
		    return false;
	    }

	    // This test and the usebugs and usefish tests fire when any single sticker carries the
	    // tag. Steal needs a non-empty player hand, and usebugs and usefish each need at least 3
	    // global bug or fish counters.
	    if (stickers.Any(s => s.Resource.Tags.Contains("steal") && !game.PlayerHand.Cards.Any()))
	    {
		    return false;
	    }

	    if (stickers.Any(s => s.Resource.Tags.Contains("usebugs") && game.GetCounterCountOfType<BugCounter>(Counter.AreaFlags.Global) < 3))
	    {
		    return false;
	    }

	    if (stickers.Any(s => s.Resource.Tags.Contains("usefish") && game.GetCounterCountOfType<FishCounter>(Counter.AreaFlags.Global) < 3))
	    {
		    return false;
	    }

	    if (card.HasStickerEffect<StickerEffect_ShootingStar>() && !game.FavBar.IsPlayerInLead())
	    {
		    return false;
	    }
	    
	    // Cost is checked against the NPC candy bar, separately from the candyCount the caller
	    // filtered on.
	    if (game.NpcCandyBar.CandyCount < card.CardCost.Cost)
	    {
		    return false;
	    }

	    return true;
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
		    // Only the first IHoldable sticker is read, and it exists because IsHoldableCard
		    // passed. An IncrementCount of 6 keeps the card; 7 or more releases it.
		    if (card.GetStickers().FirstOrDefault(s => s.Sticker.Resource is IHoldable).Sticker.Resource is IHoldable h)
		    {
			    if (h.IncrementCount >= 7)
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
	    // An empty list gives 0; otherwise only the first poison counter's quantity is counted.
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
	    // Marigold and tulip add their quantities one for one, while dandelion adds a flat 12 only
	    // from quantity 3 up. Marigold 2, tulip 1 and dandelion 3 give 15, but dandelion 2 gives
	    // only 3.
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
	    // Matches on the resource type, subclasses of T included. When no counter matches, out is
	    // null and false is returned.
	    Counter firstCounter = counters.FirstOrDefault(c => c.CounterResource is T);
	    if (firstCounter != null)
	    {
		    counter = firstCounter.CounterResource;
	    }

	    return firstCounter != null;
    }
}
