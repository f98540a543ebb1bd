/*
 * Lets the resolver discard up to quantity times the limit, counts the discards through the
 * callback, then grants shields equal to that count times shields per discard. The discard
 * screen's texts show the limit, the per-card reward and the running total for the current
 * selection.
 */
using Godot;
using System;
using System.Collections.Generic;

public class StickerEffect_CustodianHat : StickerEffectResource, IResolvable
{
	private int DiscardLimit => Int32.Parse(Data.Parameters[0]);
	private int ShieldsPerDiscard => Int32.Parse(Data.Parameters[1]);

	public override string GetDescription(int quantity)
	{
		return Utu.Tr("STICKER_CUSTODIANHAT", quantity * DiscardLimit, ShieldsPerDiscard);
	}

	public override string GetCardSubDescription(int quantity)
	{
		return new ShieldCounter(Counter.Area.Global).GetDescription();
	}

	public override string[] GetKeywords(int quantity)
	{
		return System.Array.Empty<string>();
	}

	public override string GetDiscardDescription(int quantity, List<Card> cardsToDiscard, int totalCards, int iconSize)
	{
		return "[center]" + Utu.Tr("STICKER_CUSTODIANHAT_DISCARD", quantity * DiscardLimit) + "[/center]";
	}

	public override string GetDiscardEffectDescription(int quantity, List<Card> cards, int iconSize)
	{

		return "[center]" + Utu.Tr("STICKER_CUSTODIANHAT_DISCARD_EFFECT", ShieldsPerDiscard) + "[/center]";
	}

	public override string GetDiscardEffectDescriptionAfterSelection(int quantity, List<Card> cards, int iconSize)
	{
		// With 2 shields per discard and 3 cards selected, the text shows 6.
		return "[center]" + Utu.Tr("STICKER_CUSTODIANHAT_DISCARD_SELECTION", ShieldsPerDiscard * cards.Count) + "[/center]";
	}

	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// The callback adds one per discarded card, and the count is read only after the discard
		// coroutine has finished.
		int discardCount = 0;

		// The minimum of 0 lets the player discard nothing, which leaves zero shields.
		yield return game.DiscardCards((d) => discardCount++, isPlayer, this, quantity, 0, quantity * DiscardLimit);

		Counter.Area area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
		Game.Source source = GetSource(isPlayer);
		// AddCounters is still called, with 0, when nothing was discarded.
		yield return game.AddCounters<ShieldCounter>(new ShieldCounter(area), discardCount * ShieldsPerDiscard, source, true);
	}
}
