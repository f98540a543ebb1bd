/*
 * Puts Trash stickers on random cards in the opposing hand, the parameter times quantity in total,
 * then refreshes each touched card once. Its sticker label shows the Trash sticker's own
 * description, taken from a resource the repository creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;

public class StickerEffect_Cockroach : StickerEffectResource, IResolvable, INegatable
{
	protected int HowManyStickers => Int32.Parse(Data.Parameters[0]);

	public override string GetDescription(int quantity)
	{
		if (quantity > 1)
			return Utu.Tr("STICKER_COCKROACH_PLURAL", HowManyStickers * quantity);
		else
			return Utu.Tr("STICKER_COCKROACH", HowManyStickers * quantity);

	}

	public string GetNegatedDescription(int quantity)
	{
		if (quantity > 1)
			return Utu.Tr("STICKER_COCKROACH_NEGATIVE_PLURAL", HowManyStickers, quantity);
		else
			return Utu.Tr("STICKER_COCKROACH_NEGATIVE", HowManyStickers * quantity);

	}

	public override string GetStickerLabel(int quantity)
	{
		// A new Trash resource is created on every call just to read its description.
		return GameDb.StickerRepository.CreateResource("Trash", Sticker.Effect.None).GetDescription(quantity);
	}
	public override string[] GetKeywords(int quantity)
	{
		return System.Array.Empty<string>();
	}

	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// Targets the opposing hand; an empty hand gets no sticker.
		var cards = game.GetHand(!isPlayer).Cards.ToList();
		if (cards.Count == 0)
			yield break;
		var cardHashSet = new HashSet<Card>();

		for (int i = 0; i < HowManyStickers * quantity; i++)
		{
			// Targets are picked with replacement, so one card can collect several Trash stickers.
			var stickerTargetCard = cards[RunInfo.RNG.RandiRange(0, cards.Count - 1)];
			// Refreshing is turned off while stickers are added; the loop below then refreshes
			// each distinct card exactly once.
			stickerTargetCard.AllowRefreshing = false;
			// The owner flag is !isPlayer, matching the side whose hand is targeted.
			stickerTargetCard.AddSticker("Trash", Sticker.Effect.None, !isPlayer);
			cardHashSet.Add(stickerTargetCard);
		}

		foreach (var item in cardHashSet)
		{
			item.AllowRefreshing = true;
			item.RefreshCardEffects(game);
			item.AllowRefreshing = false;
		}

		yield break;
	}
}
