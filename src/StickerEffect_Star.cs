/*
 * Grants the resolving side favour equal to parameter 0 times quantity, using the same amount for
 * the normal and negated text.
 */
using System;
using System.Collections;

public class StickerEffect_Star : StickerEffectResource, IResolvable, INegatable
{
	protected int GainHowManyStars => int.Parse(Data.Parameters[0]);

	public override string GetDescription(int quantity)
	{
		return Utu.Tr("STICKER_GALAXY", GainHowManyStars * quantity);
	}

	public override string[] GetKeywords(int quantity)
	{
		return Array.Empty<string>();
	}

	public string GetNegatedDescription(int quantity)
	{
		return Utu.Tr("STICKER_GALAXY_NEGATIVE", GainHowManyStars * quantity);
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// With 3 per sticker and quantity 2, 6 favour goes to the side given by isPlayer.
		yield return game.AddFav(GainHowManyStars * quantity, isPlayer);
	}
}
