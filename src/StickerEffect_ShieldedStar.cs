/*
 * Grants the resolving side star favour equal to parameter 0 times quantity, building the
 * description inline rather than through a translation key.
 */
using System;
using System.Collections;

public class StickerEffect_ShieldedStar : StickerEffectResource, IResolvable
{
	protected int GainHowManyStars => int.Parse(Data.Parameters[0]);
	
	public override string GetDescription(int quantity)
	{
		return $"[b]GAIN[/b] {GainHowManyStars * quantity}{TextIcon.StarPink()}";
	}

	public override string[] GetKeywords(int quantity)
	{
		return Array.Empty<string>();
	}

	public IEnumerator Resolve(Game game, bool isPLayer, int quantity, Card card)
	{
		// The amount matches the description: 3 per sticker at quantity 2 gives 6.
		yield return game.AddFav(GainHowManyStars * quantity, isPLayer, false, true);
	}
}
