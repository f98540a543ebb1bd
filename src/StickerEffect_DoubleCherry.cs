/*
 * On a successful roll, adds candy equal to the side's current candy count, doubling it. The
 * yum-yum animation runs alongside.
 */
using Godot;
using System;

public class StickerEffect_DoubleCherry : StickerEffectResource, IResolvable
{
	protected int Percentage0100 => int.Parse(Data.Parameters[0]);

	/// <summary>
	/// The text caps the chance at 100. Resolve needs no cap, since a chance of 100 or more passes
	/// every roll.
	/// </summary>
	public override string GetDescription(int quantity) => Utu.Tr("STICKER_DOUBLECHERRY", Mathf.Min(100, quantity * Percentage0100));
	public override int CandyCost => 0;

	public override string[] GetKeywords(int quantity) => new [] { "yumyum" };

	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, System.Int32 quantity, Card card)
	{
		// Rolls 1 to 100 and fails above the chance: 30 per copy at quantity 2 gives 60, so rolls
		// of 61 to 100 do nothing.
		if (RunInfo.RNG.RandiRange(1, 100) > quantity * Percentage0100)
			yield break;

		var candyBar = isPlayer ? game.PlayerCandyBar : game.NpcCandyBar;
		yield return CoroutineRunner.WaitAll(
			card.PlayYumYum(),
			game.AddCandy(candyBar.CandyCount, isPlayer, true));
	}
}
