/*
 * Gives candy equal to the first parameter times quantity to the resolving side. INegatable adds a
 * second text for negative use, but Resolve has no negative branch; which side gains depends only
 * on the isPlayer passed in.
 */
using Godot;
using System;

public class StickerEffect_ChocolateSlab : StickerEffectResource, IResolvable, INegatable
{
	protected int GainHowManyCandy => Int32.Parse(Data.Parameters[0]);
	public override string GetDescription(int quantity)
	{
		return Utu.Tr("STICKER_CHOCOLATESLAB", GainHowManyCandy * quantity);
	}
	public override string[] GetKeywords(int quantity)
	{
		return System.Array.Empty<string>();
	}
	public string GetNegatedDescription(int quantity)
	{
		return Utu.Tr("STICKER_CHOCOLATESLAB_NEGATIVE", (GainHowManyCandy * quantity));
	}
	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// A parameter of 3 with quantity 2 gives 6 candy.
		yield return game.AddCandy(GainHowManyCandy * quantity, isPlayer);
	}
}
