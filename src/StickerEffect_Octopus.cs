/*
 * Octopus sticker: takes several cards off the resolving side's draw pile, has that side discard
 * down to a draw count, and puts the rest into hand. The draw count is a parameter plus one for
 * each extra copy, and the number of cards looked at adds the discard parameter on top. This
 * resource is passed to Game.DiscardCards along with the collected cards.
 */
using Godot;
using System.Collections;
using System.Collections.Generic;

public class StickerEffect_Octopus : StickerEffectResource, IResolvable
{
	private int DrawAmount
	{
		get { return int.Parse(this.Data.Parameters[0]); }
	}

	private int DiscardAmount
	{
		get { return int.Parse(this.Data.Parameters[1]); }
	}

	public override string GetDescription(int quantity)
	{
		return Utu.Tr("STICKER_OCTOPUS", GetLookAtHowManyCards(quantity), GetDrawHowManyCards(quantity));
	}

	private int GetLookAtHowManyCards(int quantity)
	{
		// Example: draw 2 and discard 1 at quantity 2 looks at 3 + 1 = 4 cards.
		return GetDrawHowManyCards(quantity) + DiscardAmount;
	}

	private int GetDrawHowManyCards(int quantity)
	{
		return DrawAmount + (quantity - 1);
	}

	public override string GetDiscardDescription(int quantity, List<Card> cardsToDiscard, int totalCards,
		int iconSize)
	{
		// The prompt shows only the number of cards to keep.
		return Utu.Tr("STICKER_OCTOPUS_DISCARD", GetDrawHowManyCards(quantity));
	}

	public override string GetDiscardEffectDescription(int quantity, List<Card> cards)
	{
		// The discard has no extra effect text.
		return string.Empty;
	}

	public override string[] GetKeywords(int quantity)
	{
		return new[] {"take"};
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		CardPile drawPile = isPlayer ? game.PlayerDraw : game.NPCDraw;

		List<Card> cards = new List<Card>();
		int drawCount = GetDrawHowManyCards(quantity);
		int discardCount = DiscardAmount;
		int cardAmount = GetLookAtHowManyCards(quantity);

		for (int i = 0; i < cardAmount; i++)
		{
			// Only cards handed to the callback are collected, so the list can end up shorter than
			// cardAmount.
			yield return game.DrawCard(drawPile, delegate(Card c) { cards.Add(c); });
		}

		// Discarding is skipped when no more cards were collected than may be kept.
		int discardAmount = Mathf.Max(0, cards.Count - drawCount);
		if (discardAmount > 0)
		{
			List<Card> discardedCards = new List<Card>();
			yield return game.DiscardCards(delegate(Card c) { discardedCards.Add(c); }, isPlayer,
				this, quantity, drawCount, drawCount, cards, true);
			foreach (var c in discardedCards)
			{
				// Cards reported as discarded are dropped, so only the kept cards go to hand.
				cards.Remove(c);
			}
		}

		// The opponent takes kept cards one at a time; the player takes them in one batch call.
		if (!isPlayer)
		{
			foreach (var c in cards)
			{
				yield return game.DrawCardNPC(c);
			}
		}
		else
		{
			yield return game.DrawCardsPlayer(cards);
		}
	}
}
