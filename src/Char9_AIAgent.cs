/*
 * Chooses moves for one computer opponent: whether to start with a card or with candy, which
 * affordable card to play, which card to discard and which counter to remove. EvaluateCardToPlay
 * filters the hand with MeetsRequirements, falls back to the looser MeetsLowerRequirements, and
 * passes what survives to a fixed priority search of candy cards, shield cards, resolvable cards
 * and a whistle card. Counter removal runs through the static EvaluateCounterToRemove_Char9, which
 * walks a ranked list of counter types across the opponent, global and player areas and also
 * reports whether its pick was high value. The requirement checks call that same method, so bat
 * and dog cards are only played when it finds a target.
 */
using Godot;
using Godot.Collections;
using System.Collections.Generic;
using System.Linq;

public class Char9_AIAgent : AIAgent
{
	public override StartSelection EvaluateCardOrCandySelection(Game game, CardPile hand, int candyCount)
	{
		// Picks Card only when there are at least 3 candies and at least as many as GetHandCost
		// reports for the hand; otherwise it picks Candy.
		if (candyCount >= 3 && candyCount >= GetHandCost(hand))
		{
			return StartSelection.Card;
		}
		else
		{
			return StartSelection.Candy;
		}
	}

	/// <summary>
	/// Tries the candy cards in a fixed priority and returns true with the first acceptable one.
	/// Each search overwrites c, so on a false return c may still hold a found but rejected card,
	/// and callers must ignore it.
	/// </summary>
	public bool TryGetCandyCard(List<Card> cards, int candyCount, Game game, out Card c)
	{
		var quantity = game.GetCounterCountOfType<BugCounter>(Counter.AreaFlags.Global);
		// Queen Bee
		if (TryFindCardWithStickerEffect<StickerEffect_QueenBee>(cards, out c) && c.CardCost.Cost <= candyCount && quantity > 3) return true;

		if (!TryFindCardWithStickerEffect<StickerEffect_SugarGlider>(cards, out c) || c.CardCost.Cost > candyCount)
		{
			if (!TryFindCardWithStickerEffect<StickerEffect_ChocolateSlab>(cards, out c) || c.CardCost.Cost > candyCount)
			{	
				// A BMX card is skipped once candyCount reaches 6 or more.
				if (!TryFindCardWithStickerEffect<StickerEffect_BMX>(cards, out c) || c.CardCost.Cost > candyCount || candyCount >= 6)
				{
					if (!TryFindCardWithStickerEffect<StickerEffect_Football>(cards, out c) || c.CardCost.Cost > candyCount)
					{
						if (!TryFindCardWithStickerEffect<StickerEffect_Cookie>(cards, out c) || c.CardCost.Cost > candyCount)
						{
							// Cake is the last resort. It is accepted only if it is affordable and
							// PlayerCandyBar holds more than candyCount + 1 (for example, 5
							// candies allows a candyCount of 3 but not 4).
							return TryFindCardWithStickerEffect<StickerEffect_Cake>(cards, out c) && c.CardCost.Cost <= candyCount && game.PlayerCandyBar.CandyCount > candyCount + 1;
						}
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Succeeds only for an affordable card with a bike helmet sticker.
	/// </summary>
	public bool TryGetShieldCard(List<Card> cards, int candyCount, Game game, out Card c)
    {
        if(TryFindCardWithStickerEffect<StickerEffect_BikeHelmet>(cards, out c) && c.CardCost.Cost <= candyCount)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// This agent never makes an optional discard.
    /// </summary>
    protected override bool TryGetOptionalDiscard(Game game, IEnumerable<Card> hand, int howManyMoreToDiscard, out Card optionalDiscard)
	{
		optionalDiscard = null;
		return false;
	}

	protected override Card GetMandatoryDiscard(Game game, IEnumerable<Card> hand)
	{
		// Prefers to throw away a card that fails MeetsRequirements. Otherwise it discards the
		// first card, and returns null if the hand is empty.
		List<Card> mustDiscard = hand.Where(c => !MeetsRequirements(c, game)).ToList();
		if(mustDiscard.Count > 0)
		{
			return mustDiscard[0];
		}
		return hand.FirstOrDefault();
	}

    public override CounterResource EvaluateCounterToRemove(Game game)
    {
		bool unused;
        return EvaluateCounterToRemove_Char9(game, out unused);
    }

    /// <summary>
    /// The first match in the high-value chain sets isHighValue to true. A Parrot, Fish or Bug
    /// counter and the generic fallbacks set it to false. Returns null when nothing qualifies.
    /// </summary>
    public static CounterResource EvaluateCounterToRemove_Char9(Game game, out bool isHighValue)
    {
		List<Counter> oppCounters = game.GetCounters(Counter.AreaFlags.Opponent);
		List<Counter> globalCounters = game.GetCounters(Counter.AreaFlags.Global);
		List<Counter> playerCounters = game.GetCounters(Counter.AreaFlags.Player);
		// For example, GetFav(false) = 10 with 3 poison gives 7, and GetFav(true) = 4 with a
		// marigold quantity of 2 gives 6. Since 7 > 6, playerIsBehind is true and a global
		// Stegosaur counter becomes the second choice.
		int npcDetriment = game.GetFav(false) - NpcFavDetrimentalEffects(oppCounters);
		int playerPotential = game.GetFav(true) + PlayerFavPotential(playerCounters);

		bool playerIsBehind = npcDetriment > playerPotential;//if NPC has more possible fav.

		CounterResource counter;
		// The || chain stops at the first TryGetCounter that succeeds, so the order of the lines
		// is the priority order. A Dandelion counter ranks near the top only when its quantity is
		// exactly 1, and comes back later at any quantity.
		if (TryGetCounter<CatCounter>(oppCounters, out counter)
			|| (playerIsBehind && TryGetCounter<StegosaurCounter>(globalCounters, out counter))
			|| (TryGetCounter<DandelionCounter>(playerCounters, out counter) && counter.Quantity == 1)
			|| TryGetCounter<HenCounter>(playerCounters, out counter)
			|| TryGetCounter<ChickenCounter>(playerCounters, out counter)
			|| TryGetCounter<ChickenEggCounter>(playerCounters, out counter)
			|| TryGetCounter<BaseBallCounter>(oppCounters, out counter)
			|| TryGetCounter<TennisBallCounter>(oppCounters, out counter)
			|| TryGetCounter<PterodactylusCounter>(playerCounters, out counter)
			|| TryGetCounter<PigeonCounter>(playerCounters, out counter)
			|| TryGetCounter<PoisonCounter>(oppCounters, out counter)
			|| TryGetCounter<QuestCounter>(playerCounters, out counter)
			|| TryGetCounter<TulipCounter>(playerCounters, out counter)
			|| TryGetCounter<DandelionCounter>(playerCounters, out counter)
			|| TryGetCounter<CowboyHatCounter>(globalCounters, out counter)
			|| TryGetCounter<WaterLilyCounter>(playerCounters, out counter)
			|| TryGetCounter<SnakeCounter>(playerCounters, out counter)
			|| TryGetCounter<MarigoldCounter>(playerCounters, out counter)
			|| TryGetCounter<CandyTaxCounter>(globalCounters, out counter))
		{
			isHighValue = true;
			return counter;
		}

		isHighValue = false;

		if(TryGetCounter<ParrotCounter>(playerCounters, out counter)
			|| TryGetCounter<FishCounter>(globalCounters, out counter)
			|| TryGetCounter<BugCounter>(globalCounters, out counter)
			)
		{
			return counter;
		}


		// Fallback: take the first player counter that is not a baseball or tennis ball counter,
		// then the first global counter that is not a day counter.
		counter = playerCounters.Where(c => !(c.CounterResource is BaseBallCounter) && !(c.CounterResource is TennisBallCounter)).FirstOrDefault()?.CounterResource;

		if(counter == null)
		{
			counter = globalCounters.Where(c => !(c.CounterResource is DayCounter)).FirstOrDefault()?.CounterResource;
		}

		if(counter == null)
		{
			return null;
		}

		return counter;
    }

    public override Card EvaluateCardToPlay(Game game, CardPile hand, int candyCount, int cardsPlayed, bool tryPlayInOrder)
    {
        // Caps the turn at 20 cards played.
        if (cardsPlayed >= 20)
            return null;

        if(game.GetCounterCountOfType<CatCounter>(Counter.AreaFlags.Opponent) > 0)
        {
			// While the opponent area has a cat counter, the cheapest affordable card that fails
			// MeetsRequirements is played first, ahead of any useful card.
			List<Card> c_emptyChips = hand.Cards.Where(c => c.CardCost.Cost <= candyCount && !MeetsRequirements(c, game)).OrderBy(x => x.CardCost.Cost).ToList();
			if (c_emptyChips.Count > 0)
			{
				return c_emptyChips[0];
			}
		}

		List<Card> allowedCards = hand.Cards.Where(c => c.CardCost.Cost <= candyCount && MeetsRequirements(c, game)).ToList();
		Card allowedCard = EvaluateCardToPlayFromAllowedCards(game, hand, candyCount, allowedCards);

		if(allowedCard == null)
		{
			// If no strictly qualifying card gives a choice, the search is retried with the looser
			// thresholds of MeetsLowerRequirements.
			allowedCards = hand.Cards.Where(c => c.CardCost.Cost <= candyCount && MeetsLowerRequirements(c, game)).ToList();
			allowedCard = EvaluateCardToPlayFromAllowedCards(game, hand, candyCount, allowedCards);
		}

		return allowedCard;
	}

	/// <summary>
	/// Priority order: a candy card, then a shield card, then the first card with an IResolvable
	/// sticker that NpcCandyBar can pay for, and only when none of these exists, a whistle card.
	/// </summary>
	private Card EvaluateCardToPlayFromAllowedCards(Game game, CardPile hand, int candyCount, List<Card> allowedCards)
    {
		Card c_result = null;

		if (allowedCards.Count == 0)
		{
			return null;
		}

		int pFav = game.GetFav(true);
		int oFav = game.GetFav(false);

		Card cardSelected;
		if (TryGetCandyCard(allowedCards, candyCount, game, out cardSelected))
        {
            return cardSelected;
        }

		Card m_shieldCard;
		if (TryGetShieldCard(allowedCards, candyCount, game, out m_shieldCard))
		{
			return m_shieldCard;
		}

		foreach (Card card in allowedCards)
        {
            if (card.GetAllStickers().ToArray().Any(s => s.Resource is IResolvable) && game.NpcCandyBar.CandyCount >= card.CardCost.Cost)
            {
                c_result = card;
                break;
            }
        }

        if(c_result == null && TryFindCardWithStickerEffect<StickerEffect_Whistle>(allowedCards, out Card v_whistle))
        {
            return v_whistle;
        }
			
		return c_result;
	}

    public bool IsHoldableCard(Card card)
    {
        return card.GetStickers().Any(s => s.Sticker.Resource is IHoldable);
    }
    public bool ShouldHoldCard(Card card)
    {
        if (IsHoldableCard(card))
        {
            // A card should be held while the IncrementCount of its first IHoldable sticker is
            // below 6.
            return (card.GetStickers().FirstOrDefault(s => s.Sticker.Resource is IHoldable).Sticker.Resource as IHoldable).IncrementCount < 6;
        }
        return false;
    }

    /// <summary>
    /// Only poison counts as a drawback. It subtracts its full quantity, and an empty list gives 0.
    /// </summary>
    public static int NpcFavDetrimentalEffects(List<Counter> opponentAreaCounters)
    {
        if (opponentAreaCounters.Count > 0)
        {
            int npcDetriment = 0;

            Counter poisonCounter = opponentAreaCounters.FirstOrDefault(c => c.CounterResource is PoisonCounter);
            if (poisonCounter != null)
            {
                npcDetriment += poisonCounter.Quantity;
            }

            return npcDetriment;
        }
        return 0;
    }
    /// <summary>
    /// Adds the marigold and tulip quantities. Dandelion adds a flat 12 only at a quantity of 3 or
    /// more, so a quantity of 2 adds nothing.
    /// </summary>
    public static int PlayerFavPotential(List<Counter> playerCounters)
    {
        if (playerCounters.Count > 0)
        {
            int playerPotential = 0;
            Counter marigold = playerCounters.FirstOrDefault(c => c.CounterResource is MarigoldCounter);
            if (marigold != null)
            {
                playerPotential += marigold.Quantity;
            }

            Counter tulip = playerCounters.FirstOrDefault(c => c.CounterResource is TulipCounter);
            if (tulip != null)
            {
                playerPotential += tulip.Quantity;
            }

            Counter dandelion = playerCounters.FirstOrDefault(c => c.CounterResource is DandelionCounter);
            if (dandelion != null)
            {
                if (dandelion.Quantity >= 3)
                {
                    playerPotential += 12;
                }
            }
            return playerPotential;
        }
        return 0;
    }

    /// <summary>
    /// Returns the resource of the first counter of type T in the list. When there is none, it sets
    /// counter to null and returns false.
    /// </summary>
    public static bool TryGetCounter<T>(List<Counter> counters, out CounterResource counter) where T : CounterResource
	{
		counter = null;
		Counter target = counters.FirstOrDefault(c => c.CounterResource is T);
		if (target != null)
		{
			counter = target.CounterResource;
		}
		return target != null;
	}

	/// <summary>
	/// Each sticker effect the card carries adds a threshold, and failing any one of them rejects
	/// the card. For example, a BMX quantity of 2 needs GetFav(false) of at least 8 and
	/// GetCandyCount(false) of at most 6. A racket quantity of 1 needs at least 3 shield counters
	/// in the opponent area.
	/// </summary>
	private bool MeetsRequirements(Card card, Game game)
    {
		if (card.TryGetStickerByStickerEffectType<StickerEffect_BMX>(out Sticker bmxSticker))
		{
			if(game.GetFav(false) < bmxSticker.GetQuantity * 4 || game.GetCandyCount(false) > 6)
            {
				return false;
            }
		}
		if (card.TryGetStickerByStickerEffectType<StickerEffect_BikeHelmet>(out Sticker bikeHelmetSticker))
		{
			if(game.GetFav(false) < 1 + bikeHelmetSticker.GetQuantity)
            {
				return false;
            }
		}
		if (card.TryGetStickerByStickerEffectType<StickerEffect_Rollerblades>(out Sticker rollerbladesSticker))
		{
			if(game.GetCandyCount(false) < 4 * rollerbladesSticker.GetQuantity)
            {
				return false;
            }
		}
		if (card.TryGetStickerByStickerEffectType<StickerEffect_Racket>(out Sticker racketSticker))
		{
			if(game.GetCounterCountOfType<ShieldCounter>(Counter.AreaFlags.Opponent) < 2 + racketSticker.GetQuantity)
            {
				return false;
            }
		}
		if (card.TryGetStickerByStickerEffectType<StickerEffect_BaseballBat>(out Sticker batSticker))
		{
			if(game.GetFav(false) < 1)
            {
				return false;
            }
		}

		bool unused;
		// Bat cards are rejected when EvaluateCounterToRemove_Char9 finds nothing to remove. The
		// out value, named unused, receives isHighValue, and the following check uses it.
		if(card.TryGetStickerByStickerEffectType<StickerEffect_BaseballBat>(out batSticker) && EvaluateCounterToRemove_Char9(game, out unused) == null)
        {
			return false;
        }
		if(card.TryGetStickerByStickerEffectType<StickerEffect_BaseballBat>(out batSticker) && EvaluateCounterToRemove_Char9(game, out unused) != null && !unused)
        {
			// For a low-value target, for example with a bat quantity of 2, a total counter
			// quantity of 4 and GetFav(false) of 3: 4 < 6 and 3 < 5, so the card is rejected.
			if(game.GetCounters(Counter.AreaFlags.All).Sum((c) => c.Quantity) < 3 * batSticker.GetQuantity && game.GetFav(false) < 5)
            {
				return false;
            }
        }

		if (card.TryGetStickerByStickerEffectType<StickerEffect_Dog>(out Sticker dogSticker) && EvaluateCounterToRemove_Char9(game, out unused) == null)
		{
			return false;
		}
		if (card.TryGetStickerByStickerEffectType<StickerEffect_Dog>(out dogSticker) && EvaluateCounterToRemove_Char9(game, out unused) != null && !unused)
		{
			// For a dog card with a low-value target, the total counter quantity across all areas
			// must reach twice the dog quantity.
			if (game.GetCounters(Counter.AreaFlags.All).Sum((c) => c.Quantity) < 2 * dogSticker.GetQuantity)
			{
				return false;
			}
		}
		// Together with the check above, a bike helmet card needs GetFav(false) of at least 4
		// whatever its quantity.
		if (card.HasStickerEffect<StickerEffect_BikeHelmet>() && game.GetFav(false) < 4)
		{
			return false;
		}
		return true;
	}
	/// <summary>
	/// This is the same as MeetsRequirements, but BMX needs 3 per quantity instead of 4,
	/// rollerblades need 3 instead of 4, and racket needs 1 + quantity shields instead of 2 +
	/// quantity. It has no dog check and no minimum of 4 for the helmet.
	/// </summary>
	private bool MeetsLowerRequirements(Card card, Game game)
    {
		if (card.TryGetStickerByStickerEffectType<StickerEffect_BMX>(out Sticker bmxSticker))
		{
			if(game.GetFav(false) < bmxSticker.GetQuantity * 3 || game.GetCandyCount(false) > 6)
            {
				return false;
            }
		}
		if (card.TryGetStickerByStickerEffectType<StickerEffect_BikeHelmet>(out Sticker bikeHelmetSticker))
		{
			if(game.GetFav(false) < 1 + bikeHelmetSticker.GetQuantity)
            {
				return false;
            }
		}
		if (card.TryGetStickerByStickerEffectType<StickerEffect_Rollerblades>(out Sticker rollerbladesSticker))
		{
			if(game.GetCandyCount(false) < 3 * rollerbladesSticker.GetQuantity)
            {
				return false;
            }
		}
		if (card.TryGetStickerByStickerEffectType<StickerEffect_Racket>(out Sticker racketSticker))
		{
			if(game.GetCounterCountOfType<ShieldCounter>(Counter.AreaFlags.Opponent) < 1 + racketSticker.GetQuantity)
            {
				return false;
            }
		}
		if (card.TryGetStickerByStickerEffectType<StickerEffect_BaseballBat>(out Sticker batSticker))
		{
			if(game.GetFav(false) < 1)
            {
				return false;
            }
			
		}
		bool unused;
		if(card.TryGetStickerByStickerEffectType<StickerEffect_BaseballBat>(out batSticker) && EvaluateCounterToRemove_Char9(game, out unused) == null)
        {
			return false;
        }
		if(card.TryGetStickerByStickerEffectType<StickerEffect_BaseballBat>(out batSticker) && EvaluateCounterToRemove_Char9(game, out unused) != null && !unused)
        {
			// Unlike the strict check, this check sums only the global and player counters.
			if(game.GetCounters(Counter.AreaFlags.Global | Counter.AreaFlags.Player).Sum((c) => c.Quantity) < 3 * batSticker.GetQuantity && game.GetFav(false) < 5)
            {
				return false;
            }
        }

		return true;
	}
}
