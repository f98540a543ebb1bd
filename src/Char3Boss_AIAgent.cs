/*
 * Chooses the moves for one computer-controlled opponent: whether to open with a card or with
 * candy, which affordable card to play next, which card to discard and which counter to remove.
 * EvaluateCardToPlay runs a fixed chain of checks, and the first check that finds a card wins. The
 * chain starts with the free-card and candy-card checks, then sticker-specific rules keyed to fish
 * and bug counts, then a scan that skips cards whose effect would be wasted. Counter removal works
 * the same way, walking a fixed priority list through the opponent, global and player areas. Each
 * choice reads game state fresh on every call and keeps no state of its own.
 */
using System.Collections.Generic;
using System.Linq;

public class Char3Boss_AIAgent : AIAgent
{
	/// <summary>
	/// Opens with a card only when at least 3 candy is held and that covers the hand's total cost;
	/// for example, 4 candy against a hand costing 5 picks Candy.
	/// </summary>
	public override StartSelection EvaluateCardOrCandySelection(Game game, CardPile hand, int candyCount)
	{
		if (candyCount >= 3 && candyCount >= GetHandCost(hand))
		{
			return StartSelection.Card;
		}
		return StartSelection.Candy;
	}

	/// <summary>
	/// Checks candy-related stickers in priority order and returns the first affordable match.
	/// Queen Bee comes first, but only with more than 3 bug counters. Sugar Glider, Chocolate Slab
	/// and Cookie follow, and Cake comes last. Each failed lookup overwrites c, so c is only
	/// meaningful when this returns true.
	/// </summary>
	public bool TryGetCandyCard(List<Card> cards, int candyCount, Game game, out Card c)
	{
		var bugCount = game.GetCounterCountOfType<BugCounter>(Counter.AreaFlags.Global);
		
		if (TryFindCardWithStickerEffect<StickerEffect_QueenBee>(cards, out c) && c.CardCost.Cost <= candyCount && bugCount > 3)
		{
			return true;
		}
		if (!TryFindCardWithStickerEffect<StickerEffect_SugarGlider>(cards, out c) || c.CardCost.Cost > candyCount)
		{
			if (!TryFindCardWithStickerEffect<StickerEffect_ChocolateSlab>(cards, out c) || c.CardCost.Cost > candyCount)
			{
				if (!TryFindCardWithStickerEffect<StickerEffect_Cookie>(cards, out c) || c.CardCost.Cost > candyCount)
				{
					// Cake is chosen only when the player's candy bar holds at least candyCount +
					// 2; with candyCount 3, the player needs 5 or more.
					return TryFindCardWithStickerEffect<StickerEffect_Cake>(cards, out c) && c.CardCost.Cost <= candyCount && game.PlayerCandyBar.CandyCount > candyCount + 1;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// This agent never makes an optional discard.
	/// </summary>
	protected override bool TryGetOptionalDiscard(Game game, IEnumerable<Card> hand, int howManyMoreToDiscard, out Card optionalDiscard)
	{
		optionalDiscard = null;
		return false;
	}

	/// <summary>
	/// Discards whichever card the enumeration yields first, or null on an empty hand.
	/// </summary>
	protected override Card GetMandatoryDiscard(Game game, IEnumerable<Card> hand)
	{
		return hand.FirstOrDefault();
	}

	public override CounterResource EvaluateCounterToRemove(Game game)
	{
		return EvaluateCounterToRemove_Char4(game);
	}

	/// <summary>
	/// Picks the counter to remove by a fixed priority, then falls back to any player counter, then
	/// to any global counter. Returns null when no counter qualifies.
	/// </summary>
	public static new CounterResource EvaluateCounterToRemove_Char4(Game game)
	{
		List<Counter> opponentCounters = game.GetCounters(Counter.AreaFlags.Opponent);
		List<Counter> globalCounters = game.GetCounters(Counter.AreaFlags.Global);
		List<Counter> playerCounters = game.GetCounters(Counter.AreaFlags.Player);
		// Compares the NPC's fav, less its poison, with the player's fav plus flower bonuses. For
		// example, NPC fav 10 with 3 poison gives 7, and player fav 5 with Marigold 2 gives 7.
		// Since 7 > 7 is false, the Stegosaur branch is skipped.
		int favDetrimentalEffects = game.GetFav(isPlayer: false, excludeActiveFavCounters: true) - NpcFavDetrimentalEffects(opponentCounters);
		int favPotential = game.GetFav(isPlayer: true, excludeActiveFavCounters: true) + PlayerFavPotential(playerCounters);
		bool npcAhead = favDetrimentalEffects > favPotential;
		CounterResource counter;
		// The short-circuit order is the priority. A Dandelion with quantity exactly 1 ranks
		// third, and any other Dandelion quantity only matches much further down. The only
		// opponent-area counters checked here are Cat and Poison.
		if (TryGetCounter<CatCounter>(opponentCounters, out counter) || (npcAhead && TryGetCounter<StegosaurCounter>(globalCounters, out counter)) || (TryGetCounter<DandelionCounter>(playerCounters, out counter) && counter.Quantity == 1) || TryGetCounter<PoisonCounter>(opponentCounters, out counter) || TryGetCounter<PigeonCounter>(playerCounters, out counter) || TryGetCounter<HenCounter>(playerCounters, out counter) || TryGetCounter<ChickenCounter>(playerCounters, out counter) || TryGetCounter<ChickenEggCounter>(playerCounters, out counter) || TryGetCounter<QuestCounter>(playerCounters, out counter) || TryGetCounter<TulipCounter>(playerCounters, out counter) || TryGetCounter<DandelionCounter>(playerCounters, out counter) || TryGetCounter<ParrotCounter>(playerCounters, out counter) || TryGetCounter<CowboyHatCounter>(globalCounters, out counter) || TryGetCounter<WaterLilyCounter>(playerCounters, out counter) || TryGetCounter<SnakeCounter>(playerCounters, out counter) || TryGetCounter<PterodactylusCounter>(playerCounters, out counter) || TryGetCounter<MarigoldCounter>(playerCounters, out counter) || TryGetCounter<CandyTaxCounter>(globalCounters, out counter) || TryGetCounter<FishCounter>(globalCounters, out counter) || TryGetCounter<BugCounter>(globalCounters, out counter))
		{
			return counter;
		}
		// Fallback: the first player counter that is neither a BaseBall nor a TennisBall counter.
		foreach (var playerCounter in playerCounters)
		{
			var counterResource = playerCounter.CounterResource;
			if (counterResource is not BaseBallCounter && counterResource is not TennisBallCounter)
			{
				return playerCounter.CounterResource;
			}
		}
		// Then the first global counter other than a DayCounter; Day, BaseBall and TennisBall
		// counters can only be removed by name in the list above, which never names them.
		foreach (var globalCounter in globalCounters)
		{
			if (globalCounter.CounterResource is not DayCounter)
			{
				return globalCounter.CounterResource;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first card found by a chain of priority checks, or null to stop playing.
	/// </summary>
	public override Card EvaluateCardToPlay(Game game, CardPile hand, int candyCount, int cardsPlayed, bool tryPlayInOrder)
	{
		// Only cards the current candy can pay for are considered, so every later check works on
		// this filtered list.
		List<Card> list = hand.Cards.Where((Card c) => c.CardCost.Cost <= candyCount).ToList();
		Card card = null;
		if (list.Count == 0)
		{
			return null;
		}
		// Stops once 20 cards have been played this turn.
		if (cardsPlayed >= 20)
		{
			return null;
		}
		// Despite its name, this holds the player's fav. npcInLead is true when the NPC's fav is
		// strictly higher.
		int favDetrimentalEffects = game.GetFav(isPlayer: true, excludeActiveFavCounters: true);
		int npcFav = game.GetFav(isPlayer: false, excludeActiveFavCounters: true);
		bool npcInLead = favDetrimentalEffects < npcFav;
		//choose free free card over a candy card if opponent has a cat counter
		if (game.GetCounterCountOfType<CatCounter>(Counter.AreaFlags.Opponent) > 0 && TryFindEmptyCard(list, out var emptyCard))
		{
			return emptyCard;
		}
		// Candy-producing cards take priority over everything below.
		if (TryGetCandyCard(list, candyCount, game, out var candyCard))
		{
			return candyCard;
		}
		// Candy Floss is tested against the full hand size, affordable or not, and is played only
		// when the hand holds 5 or more cards.
		if ((TryFindCardWithStickerEffect<StickerEffect_CandyFloss>(list, out var c) && hand.Cards.Count() > 4) || TryFindCardWithStickerEffect<StickerEffect_Cat>(list, out c) || TryFindHoldableCardToPlay(list, out c) || TryFindCardWithStickerEffect<StickerEffect_Mouse>(list, out c))
		{
			return c;
		}
		// Fishing Rod needs at least 10 fish counters and Otter at least 6. With 7 fish, only an
		// Otter can be chosen here.
		var fishCount = game.GetCounterCountOfType<FishCounter>(Counter.AreaFlags.Global);
		if (fishCount >= 10 && TryFindCardWithStickerEffect<StickerEffect_FishingRod>(list, out var fishingRod))
		{
			return fishingRod;
		}
		if (fishCount >= 6 && TryFindCardWithStickerEffect<StickerEffect_Otter>(list, out var otter))
		{
			return otter;
		}

		var bugCount = game.GetCounterCountOfType<BugCounter>(Counter.AreaFlags.Global);
		// Praying Mantis qualifies with 3 or more bug counters, or when the same card also carries
		// a Bug, Poop or Ant Nest effect.
		if (TryFindCardWithStickerEffect<StickerEffect_QueenBee>(list, out var bugCard)
		    || TryFindCardWithStickerEffect<StickerEffect_Lizard>(list, out bugCard)
		    || TryFindCardWithStickerEffect<StickerEffect_Frog>(list, out bugCard)
		    || (TryFindCardWithStickerEffect<StickerEffect_PrayingMantis>(list, out bugCard) && (bugCount >= 3 || bugCard.HasStickerEffect<StickerEffect_Bug>() || bugCard.HasStickerEffect<StickerEffect_Poop>() || bugCard.HasStickerEffect<StickerEffect_AntNest>())))
		{
			return bugCard;
		}

		// Takes the first card that no skip rule rejects. Dragon, Stegosaur, Candy Floss and
		// holdable cards are always skipped, because they are handled by dedicated checks.
		foreach (Card item in list)
		{
			var stickers = item.GetAllStickers().ToArray();
			// A card with no stickers fails the IResolvable test and is skipped here, so the
			// All(...) tag tests below never see an empty array, where All would return true.
			if (!stickers.Any((Sticker s) => s.Resource is IResolvable) 
			    || item.HasStickerEffect<StickerEffect_Dragon>() 
			    || item.HasStickerEffect<StickerEffect_Stegosaur>() 
			    || item.HasStickerEffect<StickerEffect_CandyFloss>() 
			    || IsHoldableCard(item) 
			    || (item.HasStickerEffect<StickerEffect_Armadillo>() 
			        && game.GetCounterCountOfType<ShieldCounter>(Counter.AreaFlags.All) < 3) 
			    || (item.HasStickerEffect<StickerEffect_Pangolin>() 
			        && game.GetCounterCountOfType<ShieldCounter>(Counter.AreaFlags.All) < 6) 
			    || (item.HasStickerEffect<StickerEffect_Satellite>() && game.FeverBar.FeverMultiplier < 4) 
			    || (item.HasStickerEffect<StickerEffect_Cake>() && game.PlayerCandyBar.CandyCount < candyCount + 1) 
			    || (fishCount < 6 && item.HasStickerEffect<StickerEffect_Otter>()) 
			    || (fishCount < 6 && item.HasStickerEffect<StickerEffect_Dolphin>()) 
			    || (stickers.All((Sticker s) => s.Resource.Tags.Contains("usecounters")) && game.GetCounters().Count <= 0) 
			    || (stickers.All((Sticker s) => s.Resource.Tags.Contains("fever")) && favDetrimentalEffects > npcFav) 
			    || (stickers.Any((Sticker s) => s.Resource.Tags.Contains("steal")) && !game.PlayerHand.Cards.Any()) 
			    || (stickers.Any((Sticker s) => s.Resource.Tags.Contains("usebugs")) && game.GetCounterCountOfType<BugCounter>(Counter.AreaFlags.Global) < 3) 
			    || (stickers.Any((Sticker s) => s.Resource.Tags.Contains("usefish")) && game.GetCounterCountOfType<FishCounter>(Counter.AreaFlags.Global) < 3) 
			    || (item.HasStickerEffect<StickerEffect_ShootingStar>() && !game.FavBar.IsPlayerInLead()) 
			    || (hand.Cards.Count() <= 2 && !hand.Cards.Any((Card c) => c.HasDiscardEffects()) && stickers.Any((Sticker s) => s.Resource.Tags.Contains("discard"))) 
			    || game.NpcCandyBar.CandyCount < item.CardCost.Cost)
			{
				continue;
			}
			card = item;
			break;
		}
		// A Stegosaur is the last resort when the scan found nothing, and only while the NPC is
		// not ahead on fav.
		if (card == null && TryFindCardWithStickerEffect<StickerEffect_Stegosaur>(list, out var stegosaur) && !npcInLead)
		{
			return stegosaur;
		}
		return card;
	}

	/// <summary>
	/// Returns the first holdable card that ShouldHoldCard says to stop holding.
	/// </summary>
	public bool TryFindHoldableCardToPlay(List<Card> cards, out Card foundCard)
	{
		foreach (Card card in cards)
		{
			if (IsHoldableCard(card) && !ShouldHoldCard(card))
			{
				foundCard = card;
				return true;
			}
		}
		foundCard = null;
		return false;
	}

	/// <summary>
	/// A card is holdable when any of its stickers has an IHoldable resource.
	/// </summary>
	public bool IsHoldableCard(Card card)
	{
		return card.GetStickers().Any((Card.StickerData s) => s.Sticker.Resource is IHoldable);
	}

	/// <summary>
	/// Uses only the first IHoldable sticker. The card is held while its IncrementCount is below 6,
	/// so a count of 5 keeps it and 6 releases it.
	/// </summary>
	public bool ShouldHoldCard(Card card)
	{
		if (IsHoldableCard(card))
		{
			return ((IHoldable)card.GetStickers().FirstOrDefault((Card.StickerData s) => s.Sticker.Resource is IHoldable).Sticker.Resource).IncrementCount < 6;
		}
		return false;
	}

	/// <summary>
	/// Counts the quantity of the first Poison counter in the opponent area, or 0 when there is
	/// none.
	/// </summary>
	public new static int NpcFavDetrimentalEffects(List<Counter> opponentAreaCounters)
	{
		if (opponentAreaCounters.Count <= 0)
		{
			return 0;
		}
		int total = 0;
		Counter counter = opponentAreaCounters.FirstOrDefault((Counter c) => c.CounterResource is PoisonCounter);
		if (counter != null)
		{
			total += counter.Quantity;
		}
		return total;
	}

	/// <summary>
	/// Adds the Marigold and Tulip quantities, plus a flat 12 when Dandelion reaches 3. For
	/// example, Marigold 2, Tulip 1 and Dandelion 4 give 15.
	/// </summary>
	public new static int PlayerFavPotential(List<Counter> playerCounters)
	{
		if (playerCounters.Count <= 0)
		{
			return 0;
		}
		int total = 0;
		Counter marigold = playerCounters.FirstOrDefault((Counter c) => c.CounterResource is MarigoldCounter);
		if (marigold != null)
		{
			total += marigold.Quantity;
		}
		Counter tulip = playerCounters.FirstOrDefault((Counter c) => c.CounterResource is TulipCounter);
		if (tulip != null)
		{
			total += tulip.Quantity;
		}
		Counter dandelion = playerCounters.FirstOrDefault((Counter c) => c.CounterResource is DandelionCounter);
		if (dandelion != null && dandelion.Quantity >= 3)
		{
			total += 12;
		}
		return total;
	}

	/// <summary>
	/// Finds the first counter whose resource is of type T. It yields that resource and true, or
	/// null and false.
	/// </summary>
	public new static bool TryGetCounter<T>(List<Counter> counters, out CounterResource counter) where T : CounterResource
	{
		counter = null;
		Counter found = counters.FirstOrDefault((Counter c) => c.CounterResource is T);
		if (found != null)
		{
			counter = found.CounterResource;
		}
		return found != null;
	}
}
