using Godot;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Story opponent: plays at most one card per turn and picks the first affordable card in hand
/// order.
/// </summary>
public class StoryDnd_AIAgent : AIAgent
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
	/// Returns 0 for an empty hand, so the start choice then depends only on having 3 or more
	/// candy.
	/// </summary>
	private int GetHightestCardCost(CardPile hand)
	{
		int highestCost = 0;
		foreach (Card card in hand.Cards)
		{
			if (card.CardCost.Cost > highestCost)
			{
				highestCost = card.CardCost.Cost;
			}
		}
		return highestCost;
	}

	public override Card EvaluateCardToPlay(Game game, CardPile hand, int candyCount, int cardsPlayed, bool tryPlayInOrder)
	{
		// This opponent plays no more than one card per turn.
		if (cardsPlayed >= 1)
			return null;

		// Restrict to only playing cards that don't cost more than the candy count.
		List<Card> allowedCards = hand.Cards.Where(c => c.CardCost.Cost <= candyCount).ToList();

		if (allowedCards.Count == 0)
		{
			return null;
		}

		// Return the first card.
		return allowedCards[0];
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
		// Remove the first counter on the player's or the global side, never a cat counter.
		return game.GetCounters(Counter.AreaFlags.Global | Counter.AreaFlags.Player).FirstOrDefault(x => x.CounterResource.GetType() != typeof(CatCounter))?.CounterResource;
	}
}
