/*
 * An egg that counts end-of-turn steps and then hatches into a random sticker from a named reward
 * pool. Each end-turn resolve raises IncrementCount and refreshes the card's labels, which show
 * IncubateTime minus IncrementCount as the turns left. Once the count reaches IncubateTime, every
 * DinosaurEgg sticker on the card plays its hatch animation and is replaced in turn. The normal
 * Resolve does nothing.
 */
using Godot;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class StickerEffect_DinosaurEgg : StickerEffectResource, IResolvable, IOnStickerEndTurnResolvable, IHoldable
{
	protected int IncubateTime => Int32.Parse(Data.Parameters[0]);
	protected string StickerPool => Data.Parameters[1];
	public override int CandyCost => 0;
	public override string GetDescription(int quantity) => Utu.Tr("STICKER_DINOSAUREGG", IncubateTime - IncrementCount);
	public override string GetCardDescription(int quantity, Card card) {
		var count = SimilarStickerCount(card);
		// With more than one similar sticker on the card, the plural text also shows how many
		// there are.
		return count == 1 ?
			Utu.Tr("STICKER_DINOSAUREGG", IncubateTime - IncrementCount) :
			Utu.Tr("STICKER_DINOSAUREGG_PLURAL", IncubateTime - IncrementCount, count);
	}
	public override string[] GetKeywords(int quantity) => new string[] { "hold" };
	public int IncrementCount { get; set; }
	public System.Collections.IEnumerator OnStickerEndTurnResolvable_Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		IncrementCount++;
		card.UpdateAllLabels();
		
		if (IncrementCount < IncubateTime)
			yield break;
		
		// The exact type match counts only this class, and ToList fixes the set of eggs before any
		// sticker is replaced.
		var stickers = card.GetAllStickers().Where(x => x.Resource.GetType() == typeof(StickerEffect_DinosaurEgg)).ToList();
		foreach (var sticker in stickers) {
			// A fresh draw is made for each egg, so two eggs can hatch into different stickers. A
			// pool draw that fails throws.
			if (!GameDb.RewardPoolRepository.GetRewardPool(StickerPool).TryGetRandom(null, null, out var reward)) {
				throw new Exception($"Failed to find sticker for StickerEffect_DinosaurEgg hatch");
			}
			if (reward.RewardTypeId != RewardTypes.Sticker) {
				throw new NotImplementedException($"RewardTypeId '{reward.RewardTypeId}' (RewardId: {reward.RewardId}. PoolId: '{reward.RewardPoolId}') is not supported by shop");
			}
			
			sticker.Play_Hatch_Animation();
			// Yields one frame at a time until the hatch animation stops, so the swap happens only
			// after it has played.
			while ((sticker.AnimationPlayer.IsPlaying()))
				yield return null;
			
			card.ReplaceSticker(game, sticker, reward.RewardId, sticker.StickerEffect, sticker.IsOwnedByPlayer);
		}
	}
	
	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, System.Int32 quantity, Card card)
	{
		yield break;
	}
}
