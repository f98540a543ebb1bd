/*
 * Gives candy equal to the first parameter times quantity to the resolving side, just as
 * ChocolateSlab does. Both of its descriptions reuse the chocolate slab text keys.
 */
using Godot;
using System;

public class StickerEffect_Cookie : StickerEffectResource, IResolvable, INegatable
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
		return Utu.Tr("STICKER_CHOCOLATESLAB_NEGATIVE", GainHowManyCandy * quantity);
	}
	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// Like ChocolateSlab, there is no negative branch here; which side gains depends only on
		// isPlayer.
		yield return game.AddCandy(GainHowManyCandy * quantity, isPlayer);
	}
}
