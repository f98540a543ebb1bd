/*
 * Chooses the moves for another computer-controlled opponent with the same overall shape: a
 * card-or-candy opening, a chain of priority checks for the next card, a first-card mandatory
 * discard and delegated counter removal. This agent adds a Dragon rule that weighs counters, fav
 * and opponent shields. It releases only Dragon Egg holdables early and accepts an Otter from 3
 * fish. It also has its own skip rules for Dragon Egg, Brontosaurus, Dodo and Raptor cards, which
 * depend on total counter quantity, NPC hand contents and player candy. Nothing is stored between
 * calls.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;

public class Char3V2_AIAgent : AIAgent
{
	/// <summary>
	/// Card opening requires at least 3 candy covering the whole hand cost; otherwise Candy.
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
	/// Priority here is Sugar Glider, Chocolate Slab, Cookie, Queen Bee, then Cake. Queen Bee needs
	/// no bug count. c is overwritten by each lookup and is meaningful only on true.
	/// </summary>
	public bool TryGetCandyCard(List<Card> cards, int candyCount, Game game, out Card c)
	{
		if (!TryFindCardWithStickerEffect<StickerEffect_SugarGlider>(cards, out c) || c.CardCost.Cost > candyCount)
		{
			if (!TryFindCardWithStickerEffect<StickerEffect_ChocolateSlab>(cards, out c) || c.CardCost.Cost > candyCount)
			{
				if (!TryFindCardWithStickerEffect<StickerEffect_Cookie>(cards, out c) || c.CardCost.Cost > candyCount)
				{
					if (!TryFindCardWithStickerEffect<StickerEffect_QueenBee>(cards, out c) || c.CardCost.Cost > candyCount)
					{
						// Cake needs the player's candy bar at candyCount + 2 or more.
						return TryFindCardWithStickerEffect<StickerEffect_Cake>(cards, out c) && c.CardCost.Cost <= candyCount && game.PlayerCandyBar.CandyCount > candyCount + 1;
					}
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
	/// Discards the first card enumerated, or null for an empty hand.
	/// </summary>
	protected override Card GetMandatoryDiscard(Game game, IEnumerable<Card> hand)
	{
		return hand.FirstOrDefault();
	}

	public override CounterResource EvaluateCounterToRemove(Game game)
	{
		// Counter removal is handed to the static method on Char4_AIAgent.
		return Char4_AIAgent.EvaluateCounterToRemove_Char4(game);
	}

	/// <summary>
	/// Returns the first card found by a chain of priority checks over the affordable cards, or
	/// null to stop. No card is returned after 20 plays.
	/// </summary>
	public override Card EvaluateCardToPlay(Game game, CardPile hand, int candyCount, int cardsPlayed, bool tryPlayInOrder)
	{
		List<Card> list = hand.Cards.Where((Card c) => c.CardCost.Cost <= candyCount).ToList();
		Card card = null;
		if (list.Count == 0)
		{
			return null;
		}
		if (cardsPlayed >= 20)
		{
			return null;
		}
		// Despite its name, this holds the player's fav. npcInLead means the NPC's fav is strictly
		// higher.
		int favDetrimentalEffects = game.GetFav(isPlayer: true, excludeActiveFavCounters: true);
		int npcFav = game.GetFav(isPlayer: false, excludeActiveFavCounters: true);
		bool npcInLead = favDetrimentalEffects < npcFav;
		//choose free free card over a candy card if opponent has a cat counter
		if (game.GetCounterCountOfType<CatCounter>(Counter.AreaFlags.Opponent) > 0 && TryFindFreeCard(list, out var freeCard))
		{
			return freeCard;
		}
		// Candy cards outrank the Dragon rule and everything after it.
		if (TryGetCandyCard(list, candyCount, game, out var candyCard))
		{
			return candyCard;
		}
		// Checked before the scan below, which always skips Dragon cards, so this is the only
		// place a Dragon is chosen.
		if (ShouldPlayDragon(game, list, candyCount, out var dragon))
		{
			return dragon;
		}
		// Candy Floss needs 5 or more cards in the full hand. Holdables come back here only when
		// ShouldHoldCard releases them.
		if ((TryFindCardWithStickerEffect<StickerEffect_CandyFloss>(list, out var c) && hand.Cards.Count() > 4) || TryFindCardWithStickerEffect<StickerEffect_Cat>(list, out c) || TryFindHoldableCardToPlay(list, out c) || TryFindCardWithStickerEffect<StickerEffect_Mouse>(list, out c))
		{
			return c;
		}
		var fishCount = game.GetCounterCountOfType<FishCounter>(Counter.AreaFlags.Global);
		if (fishCount >= 10 && TryFindCardWithStickerEffect<StickerEffect_FishingRod>(list, out var fishingRod))
		{
			return fishingRod;
		}
		// The Otter threshold here is 3 fish, while the Fishing Rod still needs 10.
		if (fishCount >= 3 && TryFindCardWithStickerEffect<StickerEffect_Otter>(list, out var otter))
		{
			return otter;
		}

		// Takes the first affordable card no skip rule rejects; cards without an IResolvable
		// sticker are rejected first.
		foreach (Card item in list)
		{
			var stickers = item.GetAllStickers().ToArray();
			// Dragon Egg is skipped when nothing is removable or the summed counter quantity
			// exceeds 5, and Brontosaurus when nothing is removable or the sum is below 3. Dodo is
			// skipped when the NPC hand holds fewer than 2 cards with a holdable effect, and
			// Raptor when the player has under 2 candy.
			if (!stickers.Any((Sticker s) => s.Resource is IResolvable)
				|| item.HasStickerEffect<StickerEffect_Dragon>() 
			    || item.HasStickerEffect<StickerEffect_Stegosaur>() 
			    || item.HasStickerEffect<StickerEffect_CandyFloss>() 
			    || IsHoldableCard(item) 
			    || (item.HasStickerEffect<StickerEffect_Armadillo>() 
			        && game.GetCounterCountOfType<ShieldCounter>(Counter.AreaFlags.All) < 3) 
			    || (item.HasStickerEffect<StickerEffect_DragonEgg>() 
			        && (EvaluateCounterToRemove(game) == null 
			            || game.GetCounters().Sum((Counter x) => x.Quantity) > 5)) || (item.HasStickerEffect<StickerEffect_Brontosaurus>() 
			                                                                 && (EvaluateCounterToRemove(game) == null 
			                                                                     || game.GetCounters().Sum((Counter x) => x.Quantity) < 3)) || (item.HasStickerEffect<StickerEffect_Dodo>() 
			                                                                                                                                    && game.NPCHand.Cards.Sum((Card x) => x.HasStickerEffect<IHoldable>() 
			                                                                                                                                        ? 1 
			                                                                                                                                        : 0) < 2) 
			    || (item.HasStickerEffect<StickerEffect_Raptor>() && game.PlayerCandyBar.CandyCount < 2) 
			    || (item.HasStickerEffect<StickerEffect_Cake>() && game.PlayerCandyBar.CandyCount < candyCount + 1) 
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
		// If the scan found nothing, a Stegosaur is played unless the NPC leads on fav.
		if (card == null && TryFindCardWithStickerEffect<StickerEffect_Stegosaur>(list, out var stegosaur) && !npcInLead)
		{
			return stegosaur;
		}
		return card;
	}

	/// <summary>
	/// Plays a Dragon only when all of these hold: at least 2 global-plus-player counters or player
	/// fav of 2 or more, the player's fav at least the NPC's, and opponent shields not above the
	/// player's fav times the fever multiplier.
	/// </summary>
	private bool ShouldPlayDragon(Game game, List<Card> cards, int candyCount, out Card card)
	{
		int favDetrimentalEffects = game.GetFav(isPlayer: true, excludeActiveFavCounters: true);
		int npcFav = game.GetFav(isPlayer: false, excludeActiveFavCounters: true);
		card = null;
		if (TryFindCardWithStickerEffect<StickerEffect_Dragon>(cards, out var c))
		{
			if (game.GetCounters(Counter.AreaFlags.Global | Counter.AreaFlags.Player).Count >= 2 || favDetrimentalEffects >= 2)
			{
				if (favDetrimentalEffects >= npcFav)
				{
					// For example, player fav 3 with multiplier 2 gives 6, so 7 opponent shields
					// block the Dragon while 6 do not.
					if (game.GetCounterCountOfType<ShieldCounter>(Counter.AreaFlags.Opponent) > favDetrimentalEffects * game.FeverBar.FeverMultiplier)
					{
						return false;
					}
					// card stays null on every false return.
					if (candyCount >= c.CardCost.Cost)
					{
						card = c;
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the first holdable card that ShouldHoldCard releases.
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

	public bool IsHoldableCard(Card card)
	{
		return card.GetStickers().Any((Card.StickerData s) => s.Sticker.Resource is IHoldable);
	}

	/// <summary>
	/// Holds every holdable card unless its first IHoldable sticker resource is a Dragon Egg
	/// effect. That makes Dragon Egg cards the only ones TryFindHoldableCardToPlay returns.
	/// </summary>
	public bool ShouldHoldCard(Card card)
	{
		if (IsHoldableCard(card))
		{
			return !(card.GetStickers().FirstOrDefault((Card.StickerData s) => s.Sticker.Resource is IHoldable).Sticker.Resource as IHoldable is StickerEffect_DragonEgg);
		}
		return false;
	}

	/// <summary>
	/// Quantity of the first Poison counter among the opponent counters, or 0.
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
	/// Adds the Marigold and Tulip quantities, plus 12 once Dandelion reaches 3. For example, Tulip
	/// 4 and Dandelion 2 give 4.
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
	/// Yields the resource of the first counter of type T with true, or null with false.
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
