/*
 * Chooses moves for a general computer opponent using a fixed order of checks over the affordable
 * cards in its hand. EvaluateCardToPlay tries special cases in turn: a cat counter with an empty
 * card, a dragon as the first card of the turn, candy cards, fish and bug cards, and finally the
 * first resolvable card that passes tag-based skips. Counter removal prefers specific opponent
 * counters and otherwise picks a random global or player counter. Discards always take the first
 * card, and optional discards are never made.
 */
using Godot;
using Godot.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

public class Default_AIAgent : AIAgent
{
	public override StartSelection EvaluateCardOrCandySelection(Game game, CardPile hand, int candyCount)
	{
		// If candy count is greater than or equal to three and it's greater than the highest card in the player's hand.
		if (candyCount >= 3 && candyCount >= GetHightestCardCost(hand))
		{
			return StartSelection.Card;
		}
		else
		{
			return StartSelection.Candy;
		}
	}

	/// <summary>
	/// Searches for sugar glider, chocolate slab, cookie and queen bee cards in that order,
	/// returning the first affordable one. Cake comes last and needs PlayerCandyBar to exceed
	/// candyCount + 1. On a false return, c may still hold a rejected card.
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
						return TryFindCardWithStickerEffect<StickerEffect_Cake>(cards, out c) && c.CardCost.Cost <= candyCount && game.PlayerCandyBar.CandyCount > candyCount + 1;
					}
				}
			}
		}
		return true;
	}

	protected override bool TryGetOptionalDiscard(Game game, IEnumerable<Card> hand, int howManyMoreToDiscard, out Card optionalDiscard)
	{
		optionalDiscard = null;
		return false;
	}

	protected override Card GetMandatoryDiscard(Game game, IEnumerable<Card> hand)
	{
		// Discard first card in hand.
		return hand.FirstOrDefault();
	}

    public override CounterResource EvaluateCounterToRemove(Game game)
    {
		// If there are no counters do nothing.
		if (game.GetCounters(Counter.AreaFlags.All).Count == 0)
		{
			return null;
		}

		// If there is a cat counter remove it.
		if (game.GetCounterCountOfType<CatCounter>(Counter.AreaFlags.Opponent) > 0)
        {
            // Returns a newly created counter resource for the opponent area instead of the one
            // stored on the board.
            return new CatCounter(Counter.Area.Opponent);
        }
		// If there is a base ball counter remove it.
		else if (game.GetCounterCountOfType<BaseBallCounter>(Counter.AreaFlags.Opponent) > 0)
		{
			return new BaseBallCounter(Counter.Area.Opponent);
		}
		// If there is a tennis ball counter remove it.
		else if (game.GetCounterCountOfType<TennisBallCounter>(Counter.AreaFlags.Opponent) > 0)
		{
			return new TennisBallCounter(Counter.Area.Opponent);
		}

		// If there are other counters remove them.
		List<Counter> counters = game.GetCounters(Counter.AreaFlags.Global | Counter.AreaFlags.Player).Where(x => x.CounterResource.GetType() != typeof(CatCounter)).ToList();
		if (counters.Count == 0)
			return null;

		// RandiRange includes both of its bounds, so the upper bound is Count - 1 to keep the
		// index inside the list.
		return counters[RunInfo.RNG.RandiRange(0, counters.Count - 1)].CounterResource;
    }

    public override Card EvaluateCardToPlay(Game game, CardPile hand, int candyCount, int cardsPlayed, bool tryPlayInOrder)
    {
		List<Card> allowedCards = hand.Cards.Where(c => c.CardCost.Cost <= candyCount).ToList();
		Card c_result = null;

		if (allowedCards.Count == 0)
		{
			return null;
		}

        // The 20-card cap is checked only after the empty-hand check, and both return null.
        if (cardsPlayed >= 20)
            return null;

		int pFav = game.GetFav(true);
		int oFav = game.GetFav(false);

		// If there is a cat counter and an empty card is affordable then play it.
		Card c_emptyChip;
		if (game.GetCounterCountOfType<CatCounter>(Counter.AreaFlags.Opponent) > 0 && TryFindEmptyCard(allowedCards, out c_emptyChip))
		{
			return c_emptyChip;
		}
		// Check if dragon meets the requirements and play it before any other card.
		Card c_dragon;
		if(cardsPlayed == 0 && TryFindCardWithStickerEffect<StickerEffect_Dragon>(allowedCards, out c_dragon))
        {
			// The dragon is skipped when there are fewer than 2 global and player counters and
			// pFav is below 2. Otherwise it also needs pFav >= oFav. For example, 1 counter with
			// pFav 3 and oFav 2 plays it, while 1 counter with pFav 1 does not.
			if(!(game.GetCounters(Counter.AreaFlags.Global | Counter.AreaFlags.Player).Count < 2 && pFav < 2))
            {
				if(pFav >= oFav && candyCount >= c_dragon.CardCost.Cost)
                {
					return c_dragon;
				}
            }
        }
		Card cardSelected;
		if (TryGetCandyCard(allowedCards, candyCount, game, out cardSelected))
        {
            return cardSelected;
        }
		// fish
		int fishCount = game.GetCounterCountOfType<FishCounter>(Counter.AreaFlags.Global);
		Card c_fishRod;
		// With 10 or more global fish, a fishing rod card comes first. An otter card needs only 3.
		if(fishCount >= 10 && TryFindCardWithStickerEffect<StickerEffect_FishingRod>(allowedCards, out c_fishRod))
        {
			return c_fishRod;
        }
		Card c_otter;
		if(fishCount >= 3 && TryFindCardWithStickerEffect<StickerEffect_Otter>(allowedCards, out c_otter))
        {
			return c_otter;
        }
		//Bugs
		int bugCount = game.GetCounterCountOfType<BugCounter>(Counter.AreaFlags.Global);
		Card c_queenBee;
		// Because && binds tighter than ||, a queen bee or lizard card is taken whenever one is
		// found. The bug count and the bug, poop and ant nest sticker checks apply only to the
		// frog search.
		if(TryFindCardWithStickerEffect<StickerEffect_QueenBee>(allowedCards, out c_queenBee)
			|| TryFindCardWithStickerEffect<StickerEffect_Lizard>(allowedCards, out c_queenBee)
			|| TryFindCardWithStickerEffect<StickerEffect_Frog>(allowedCards, out c_queenBee) && (bugCount >= 3 
			|| c_queenBee.HasStickerEffect<StickerEffect_Bug>()
			|| c_queenBee.HasStickerEffect<StickerEffect_Poop>()
			|| c_queenBee.HasStickerEffect<StickerEffect_AntNest>()))
		{
			return c_queenBee;
		}

		foreach (Card card in allowedCards)
        {
			Sticker[] stickers = card.GetAllStickers().ToArray();
            // Dragon cards are left out here so that a dragon is only played through the
            // first-card check above.
            if (stickers.Any(s => s.Resource is IResolvable) && !card.HasStickerEffect<StickerEffect_Dragon>())
            {
				if(card.HasStickerEffect<StickerEffect_Cake>() && game.PlayerCandyBar.CandyCount < candyCount + 1)
                {
					continue;
				}
				// All() needs every sticker on the card to carry the tag. The IResolvable test
				// above ensures there is at least one sticker, so All() is never true just because
				// the collection is empty.
				if(stickers.All(s => s.Resource.Tags.Contains("usecounters")) && game.GetCounters(Counter.AreaFlags.All).Count <= 0)
                {
					continue;
                }
				if(stickers.All(s => s.Resource.Tags.Contains("fever")) && pFav > oFav)
                {
					continue;
                }
				if(stickers.Any(s => s.Resource.Tags.Contains("steal")) && !game.PlayerHand.Cards.Any())
				{
					continue;
				}
				if(stickers.Any(s => s.Resource.Tags.Contains("usebugs")) && game.GetCounterCountOfType<BugCounter>(Counter.AreaFlags.Global) < 3)
				{
					continue;
				}
				if(stickers.Any(s => s.Resource.Tags.Contains("usefish")) && game.GetCounterCountOfType<FishCounter>(Counter.AreaFlags.Global) < 3)
				{
					continue;
				}
				if(card.HasStickerEffect<StickerEffect_ShootingStar>() && !game.FavBar.IsPlayerInLead())
				{
					continue;
				}
				// A card tagged as a discard card is skipped when this hand has 2 or fewer cards
				// and none of them has discard effects.
				if(hand.Cards.Count() <= 2 && !hand.Cards.Any(c => c.HasDiscardEffects()) && stickers.Any(s => s.Resource.Tags.Contains("discard")))
				{
					continue;
				}
				// The first card that passes every skip and that NpcCandyBar can afford is played.
				// If none does, the result is null.
				if (game.NpcCandyBar.CandyCount >= card.CardCost.Cost)
                {
                    c_result = card;
                    break;
                }
            }
        }

        return c_result;
	}
}
