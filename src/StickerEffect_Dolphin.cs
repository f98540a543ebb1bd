/*
 * Grants fav when enough fish counters exist. The reward scales with quantity, but the required
 * count does not.
 */
using Godot;
using System;
using System.Collections;

public class StickerEffect_Dolphin : StickerEffectResource, IResolvable
{
	protected int RequiredFishCount => Int32.Parse(Data.Parameters[0]);
	protected int HowManyStars => Int32.Parse(Data.Parameters[1]);
	public override string GetDescription(int quantity) => Utu.Tr("STICKER_DOLPHIN", RequiredFishCount, HowManyStars * quantity);
	public override string[] GetKeywords(int quantity) => new string[] {};
	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, System.Int32 quantity, Card card)
	{
		// Counts fish in the global area plus the resolving side's own area, never the other
		// side's.
		var flags = isPlayer ? Counter.AreaFlags.Global | Counter.AreaFlags.Player : Counter.AreaFlags.Global | Counter.AreaFlags.Opponent;
		var num = game.GetCounterCountOfType<FishCounter>(flags);
		// Fish are only counted, not spent. Below the threshold nothing happens.
		if (num < RequiredFishCount)
			yield break;

		yield return game.AddFav(quantity * HowManyStars, isPlayer);
	}
}
