/*
 * Moves fav from the opponent to the resolving side.
 */
using Godot;
using System;

public class StickerEffect_EyePatch : StickerEffectResource, IResolvable
{
	private int StealHowManyStars => Int32.Parse(Data.Parameters[0]);

	public override string GetDescription(int quantity) => Utu.Tr("STICKER_GENERIC_STEAL", GetStealHowManyStars(quantity), "[icon=star]");

	/// <summary>
	/// Each extra copy adds one: a base of 3 at quantity 3 steals 5.
	/// </summary>
	private int GetStealHowManyStars(int quantity) => StealHowManyStars + (quantity - 1);

	public override string[] GetKeywords(int quantity) => new string[] { };

	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, System.Int32 quantity, Card card)
	{
		var stealHowMuch = GetStealHowManyStars(quantity);
		// Capped at what the opponent has. An opponent with 0 fav ends the effect with nothing
		// moved.
		var clampedFav = Mathf.Min(stealHowMuch, game.GetFav(!isPlayer));
		if (clampedFav <= 0)
			yield break;
		
		// The amount is taken from the opponent first and then given, so the same amount leaves
		// and arrives.
		yield return game.AddFav(-clampedFav, !isPlayer);
		yield return game.AddFav(clampedFav, isPlayer);
	}
}
