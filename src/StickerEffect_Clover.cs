/*
 * Reacts when another sticker on the card resolves. With a chance of quantity times the parameter
 * percent, it plays lucky animations on both stickers and then runs the effect coroutine it was
 * handed.
 */
using Godot;
using System;

public class StickerEffect_Clover : StickerEffectResource, IOnStickerResolveResolvable
{
	protected int Percentage0100 => Int32.Parse(Data.Parameters[0]);
	public override int CandyCost => 0;


	public override string GetDescription(int quantity)
	{
		// The shown chance is capped at 100, even though the roll below uses the uncapped product.
		return Utu.Tr("STICKER_CLOVER", Mathf.Min(100, quantity * Percentage0100));
	}

	public override string[] GetKeywords(int quantity)
	{
		return new string[] { "lucky" };
	}

	public System.Collections.IEnumerator OnStickerResolve_Resolve(Game game, bool isPLayer, int resolvedQuantity, Card card,
		Sticker resolvedSticker, int resolvedStickerIndex, System.Collections.IEnumerator stickerEffect, int quantity)
	{
		// The roll runs from 1 to 100, both inclusive. Two clovers at 25 give 50, so rolls 1..50
		// succeed; a product of 100 or more always succeeds.
		if (RunInfo.RNG.RandiRange(1, 100) > quantity * Percentage0100)
		{
			yield break;
		}

		// Both lucky animations run together and are awaited before the handed-in effect runs.
		yield return CoroutineRunner.WaitAll(
			card.ProcLucky(resolvedSticker),
			card.ProcLucky(card.GetStickerByStickerEffectType<StickerEffect_Clover>()));
		yield return stickerEffect;
	}
}
