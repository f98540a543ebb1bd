/*
 * Works like the random-hatching egg but always hatches into the "Dodo" sticker after IncubateTime
 * end-of-turn steps. IncrementCount rises on each end-turn resolve, and the labels show the turns
 * left. Its sticker label and sub-label come from a newly created Dodo resource with the same
 * effect, so the egg shows what it will become. Resolve itself does nothing.
 */
using Godot;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class StickerEffect_DodoEgg : StickerEffectResource, IResolvable, IOnStickerEndTurnResolvable, IHoldable
{
	protected int IncubateTime => Int32.Parse(Data.Parameters[0]);
	public override int CandyCost => 0;
	
	public int IncrementCount { get; set; }
	public override string GetDescription(int quantity) => Utu.Tr("STICKER_DINOSAUREGG_SPECIFIC", IncubateTime - IncrementCount);
	public override string GetCardDescription(int quantity, Card card) {
		var count = SimilarStickerCount(card);
		return count == 1 ?
			Utu.Tr("STICKER_DINOSAUREGG_SPECIFIC", IncubateTime - IncrementCount) :
			Utu.Tr("STICKER_DINOSAUREGG_SPECIFIC_PLURAL", IncubateTime - IncrementCount, count);
	}
	public override string GetStickerLabel(int quantity) {
		// Created with this egg's own effect, so the preview text matches the effect the hatched
		// Dodo will carry.
		var sticker = GameDb.StickerRepository.CreateResource("Dodo", StickerEffect);
		return sticker.GetDescription(quantity);
	}

	public override string GetStickerSubLabel(int quantity) {
		var sticker = GameDb.StickerRepository.CreateResource("Dodo", StickerEffect);
		return sticker.GetCardSubDescription(quantity);
	}

	/// <summary>
	/// Returns the gold count unchanged and ignores the total; the holo override below does the
	/// same for holo.
	/// </summary>
	public override int GetStickerGoldCount(int total, int holo, int gold) {
		return gold;
	}

	public override int GetStickerHoloCount(int total, int holo, int gold) {
		return holo;
	}
	public override string[] GetKeywords(int quantity) => new string[] {"hold"};
	public System.Collections.IEnumerator OnStickerEndTurnResolvable_Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		IncrementCount++;
		card.UpdateAllLabels();
		
		if (IncrementCount < IncubateTime)
			yield break;
		
		// Takes a snapshot of every DodoEgg on the card before any replacement. The exact type
		// check leaves out subclasses.
		var stickers = card.GetAllStickers().Where(x => x.Resource.GetType() == typeof(StickerEffect_DodoEgg)).ToList();
		foreach (var sticker in stickers)
		{
			sticker.Play_Hatch_Animation();
			while ((sticker.AnimationPlayer.IsPlaying()))
				yield return null;
			
			// Each egg passes its own effect and owner to the replacement Dodo sticker.
			card.ReplaceSticker(game, sticker, "Dodo", sticker.StickerEffect, sticker.IsOwnedByPlayer);
		}
	}
	
	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, System.Int32 quantity, Card card)
	{
		yield break;
	}
}
