/*
 * Peeks at the top cards of the resolver's draw pile and offers a discard from that selection;
 * each discarded card is removed from the draw pile if it is still there. The look count is 2 plus
 * one per extra stacked sticker, and the discard count is 1.
 */
using Godot;
using System.Linq;

public class StickerEffect_CrystalBall : StickerEffectResource, IResolvable
{
	private int LookAmount => 2;
	private int DiscardAmount => 1;
	public override int CandyCost => 0;

	public override string GetDescription(int quantity)
	{
		int lookAmount = GetLookAmount(quantity);

		return Utu.Tr("STICKER_CRYSTALBALL", lookAmount);
	}

	private int GetLookAmount(int quantity)
	{
		// Quantity 1 gives 2 and quantity 3 gives 4.
		return LookAmount + (quantity - 1);
	}

	public override string GetDiscardDescription(int quantity, System.Collections.Generic.List<Card> cardsToDiscard, int totalCards, int iconSize)
	{
		// The text shows totalCards minus the look count.
		return Utu.Tr("STICKER_CRYSTALBALL_DISCARD", totalCards - GetLookAmount(quantity));
	}

	public override string GetDiscardEffectDescription(int quantity, System.Collections.Generic.List<Card> cards, int iconSize)
	{
		return Utu.Tr("STICKER_CRYSTALBALL_DISCARD_EFFECT", 1);
	}

	public override string[] GetKeywords(int quantity)
	{
		return new string[] { "take" };
	}

	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		var drawPile = isPlayer ? game.PlayerDraw : game.NPCDraw;
		int discardCount = DiscardAmount;

		// - Look at up to 2 cards, - Discard up to 1 of them
		int lookAmount = GetLookAmount(quantity);

		var lookedAtCards = game.PeekCards(isPlayer, lookAmount).ToList();
		// The discard count is capped at the number of cards actually peeked.
		discardCount = Mathf.Min(discardCount, lookedAtCards.Count);

		int takeAmount;
		// If 2 cards are peeked, discardCount is 1 and takeAmount is 1. If only 1 card is peeked,
		// the counts match, takeAmount becomes 0 and the effect exits. If none are peeked,
		// discardCount is 0 and it exits.
		if (lookedAtCards.Count == discardCount)
		{
			takeAmount = lookedAtCards.Count - 1;
		}
		else
		{
			takeAmount = discardCount;
		}

		if (discardCount <= 0 || takeAmount <= 0)
			yield break;

		yield return game.DiscardCards(onDiscard: (c) =>
		{
			// The card is removed only if it is still in the draw pile.
			if (drawPile.Cards.Contains(c))
			{
				drawPile.RemoveCard(c);
			}
		}, isPlayer, this, quantity, takeAmount, discardCount, cardSelection: lookedAtCards);
	}
}
