/*
 * Keeps an ordered list of Card nodes, with the end of the list as the top of the pile, and
 * mirrors that list in the scene tree by parenting each added card under GetContainer() and
 * detaching it on removal. Every add and removal path ends in AddCard or RemoveCard, which raise
 * CardAdded and CardRemoved, so draws, random draws and Clear all notify listeners. Sorting,
 * shuffling and reordering only rearrange the list and raise no event.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;

[Tool]
public partial class CardPile : Control
{
	public event System.Action<Card> CardAdded;
	public event System.Action<Card> CardRemoved;

	[Export]
	public bool CardsAreHidden = true;

	protected List<Card> _cards = new List<Card>();

	public IEnumerable<Card> Cards => _cards;

	/// <summary>
	/// Subclasses can override this to parent cards under another node; AddCard and RemoveCard both
	/// call it, so it should return the same node each time.
	/// </summary>
	protected virtual Control GetContainer()
	{
		return this;
	}

	public void AddCards(IEnumerable<Card> cards)
	{
		foreach (var c in cards)
		{
			AddCard(c);
		}
	}

	public void SortCardsByCostAscending()
	{
		_cards = _cards.OrderByDescending(c => c.CardCost.Cost).ToList();
	}

	public void SortCardsByCostDescending()
	{
		_cards = _cards.OrderBy(c => c.CardCost.Cost).ToList();
	}

	public void SortCards(bool ascending, System.Func<Card, int> selector)
	{
		if (ascending)
		{
			_cards = _cards.OrderBy(selector).ToList();
		}
		else
		{
			_cards = _cards.OrderByDescending(selector).ToList();
		}
	}

	public void AddCard(Card card, int? index = null)
	{
		// Duplicates are matched by UniqueId rather than by reference, and are reported and
		// skipped without changing the pile.
		if (_cards.Any(c => c.UniqueId == card.UniqueId))
		{
			GD.PrintErr("Tried to add a card to a pile that is already in the pile");
			return;
		}

		if (card.GetParent() != null)
		{
			card.Reparent(GetContainer());
		}
		else
		{
			GetContainer().AddChild(card);
		}

		if (!index.HasValue)
		{
			_cards.Add(card);
		}
		else
		{
			// An out-of-range index is clamped, so -3 inserts at the bottom and 99 on a 4-card
			// pile appends at the top.
			_cards.Insert(Mathf.Clamp(index.Value, 0, _cards.Count), card);
		}

		// Hidden piles also reset the position, so their cards stack at the container origin.
		card.Visible = !CardsAreHidden;

		if (CardsAreHidden)
		{
			card.Position = Vector2.Zero;
		}

		CardAdded?.Invoke(card);
	}

	public void RemoveCard(Card card)
	{
		// Removing a card that is not in the list throws before any scene or event change.
		if (!_cards.Remove(card))
		{
			throw new System.Exception("Could not remove card");
		}

		// The card is detached only if this pile's container is still its parent, so a card
		// already moved elsewhere stays where it is.
		if (card.GetParent() == GetContainer())
		{
			GetContainer().RemoveChild(card);
		}

		if (CardsAreHidden)
		{
			card.Position = Vector2.Zero;
		}

		CardRemoved?.Invoke(card);
	}

	public Card[] PeekCards(int amount)
	{
		amount = Mathf.Min(amount, _cards.Count);

		Card[] result = new Card[amount];
		
		if (_cards.Count == 0)
		{
			throw new System.Exception("No cards to draw");
		}

		// Reads from the top down: with five cards and amount 2 the result is [_cards[4],
		// _cards[3]], and both cards stay in the pile.
		for (int i = 0; i < amount; i++)
		{
			result[i] = _cards[_cards.Count - 1 - i];
		}

		return result;
	}
	
	public Card DrawCard()
	{
		if (_cards.Count == 0)
		{
			throw new System.Exception("No cards to draw");
		}

		Card card = _cards[^1];
		RemoveCard(card);

		return card;
	}
	
	public Card DrawRandomCardIfAny()
	{
		if (_cards.Count == 0)
		{
			return null;
		}

		var index = RunInfo.RNG.RandiRange(0, _cards.Count-1);
		var card = _cards[index];
		
		RemoveCard(card);

		return card;
	}

	public void Shuffle()
	{
		// Fisher–Yates shuffle: each position i swaps with a random index in 0..i (RandiRange is
		// inclusive), and the i = 0 step swaps the first card with itself.
		for (int i = _cards.Count-1; i >= 0; i--)
		{

			var r = RunInfo.RNG.RandiRange(0, i);
			var temp = _cards[r];
			var temp2 = _cards[i];
			_cards[r] = temp2;
			_cards[i] = temp;
		}
	}

	public void InsertCardFromIndexToIndex(int indexFrom, int indexTo)
	{
		var card = _cards[indexFrom];
		
		_cards.RemoveAt(indexFrom);
		// Removing first shifts later indices down by one, so moving index 1 to 4 in [A,B,C,D,E]
		// inserts B at 3, giving [A,C,D,B,E], just before the card that was at index 4.
		var ti = (indexTo > indexFrom) ? indexTo - 1 : (indexTo);
		_cards.Insert(ti, card);
	}

	public List<Card> GetCardRange(int index, int count)
	{
		return _cards.GetRange(index, count);
	}
	
	public void Clear()
	{
		if (_cards == null)
		{
			return;
		}

		// Iterates from the end because each RemoveCard call shrinks the list.
		for (var i = _cards.Count - 1; i >= 0; i--)
		{
			var card = _cards[i];
			RemoveCard(card);
		}
	}
}
