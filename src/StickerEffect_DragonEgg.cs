/*
 * An egg sticker with two behaviours. On resolve, the owner may remove up to HowManyTokensToBurn
 * times quantity counters from any area, and each removed counter gets a fire effect at its
 * position. On each end-of-turn step IncrementCount rises. When it reaches IncubateTime, every
 * DragonEgg on the card hatches into the "Dragon" sticker, whose text the egg already shows
 * through its label overrides.
 */
using Godot;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class StickerEffect_DragonEgg : StickerEffectResource, IResolvable, IOnStickerEndTurnResolvable, IHoldable
{
	
	protected int HowManyTokensToBurn => Int32.Parse(Data.Parameters[0]);
	protected int IncubateTime => Int32.Parse(Data.Parameters[1]);
	public override int CandyCost => 0;

	public override string GetDescription(int quantity) => Utu.Tr("STICKER_DRAGONEGG", HowManyTokensToBurn * quantity, IncubateTime - IncrementCount);
	/// <summary>
	/// A single egg shows the burn amount and the turns left. Several eggs add the count of similar
	/// stickers.
	/// </summary>
	public override string GetCardDescription(int quantity, Card card) {
		var count = SimilarStickerCount(card);
		return count == 1 ?
			Utu.Tr("STICKER_DRAGONEGG", HowManyTokensToBurn * quantity, IncubateTime - IncrementCount) :
			Utu.Tr("STICKER_DRAGONEGG_CARD", HowManyTokensToBurn * quantity, IncubateTime - IncrementCount, count);
	}
	public override string GetStickerLabel(int quantity) {
		// Built with this egg's effect, so a holographic egg previews the holographic Dragon text,
		// including its coin reward.
		var sticker = GameDb.StickerRepository.CreateResource("Dragon", StickerEffect);
		return sticker.GetDescription(quantity);
	}

	public override string GetStickerSubLabel(int quantity) {
		var sticker = GameDb.StickerRepository.CreateResource("Dragon", StickerEffect);
		return sticker.GetCardSubDescription(quantity);
	}

	public override int GetStickerGoldCount(int total, int holo, int gold) {
		return gold;
	}

	public override int GetStickerHoloCount(int total, int holo, int gold) {
		return holo;
	}
	public override string[] GetKeywords(int quantity) => new string[] {"hold"};

	public int IncrementCount { get; set; }

	public System.Collections.IEnumerator OnStickerEndTurnResolvable_Resolve(Game game, bool isPlayer, int quantity, Card card) {
		IncrementCount++;
		card.UpdateAllLabels();
		// With IncubateTime 3, the egg hatches on the third end-turn step; earlier steps only
		// refresh the labels.
		if (IncrementCount < IncubateTime) {
			yield break;
		}
		var stickers = card.GetAllStickers().Where(x => x.Resource.GetType() == typeof(StickerEffect_DragonEgg)).ToList();
		foreach (var sticker in stickers)
		{
			sticker.Play_Hatch_Animation();
			// Waits frame by frame for the hatch animation before swapping in the Dragon.
			while ((sticker.AnimationPlayer.IsPlaying()))
				yield return null;
			
			card.ReplaceSticker(game, sticker, "Dragon", sticker.StickerEffect, sticker.IsOwnedByPlayer);
		}
		yield break;
	}

	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, System.Int32 quantity, Card card) {
		yield return game.SelectCountersToRemove(isPlayer, Counter.AreaFlags.All, 0, HowManyTokensToBurn * quantity,
			counterResource => CounterFireAnimation(game, counterResource),
			Utu.Tr("GAME_REMOVEUPTOXTOKENS_TITLE", HowManyTokensToBurn * quantity));
	}

	/// <summary>
	/// As an iterator, none of this body runs until the caller enumerates the returned IEnumerator.
	/// </summary>
	IEnumerator CounterFireAnimation(Game game, CounterResource counterResource)
	{
		// Maps the counter's single area to the matching flag so that only that area is searched.
		// An unlisted area throws.
		Counter.AreaFlags flag = counterResource.Area switch
		{
			Counter.Area.Global => Counter.AreaFlags.Global,
			Counter.Area.Player => Counter.AreaFlags.Player,
			Counter.Area.Opponent => Counter.AreaFlags.Opponent,
			_ => throw new ArgumentOutOfRangeException()
		};
		
		// Matches by Id. If the counter is no longer found, no fire is shown.
		var counter = game.GetCounters(flag).FirstOrDefault(c => c.Id == counterResource.Id);
		if (counter is null)
			yield break;

		game.CreateFireVFXToPosition(counter.GlobalPosition);
	}
}
