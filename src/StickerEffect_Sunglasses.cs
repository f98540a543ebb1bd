using Godot;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// When played, takes stars from the side opposite the owner.
/// </summary>
public class StickerEffect_Sunglasses : StickerEffectResource, IResolvable
{
	protected int StarCountToRemove => int.Parse(Data.Parameters[0]);

	public override string GetDescription(int quantity)
	{
        return Utu.Tr("STICKER_SUNGLASSES", RemoveHowManyStars(quantity));
	}
	/// <summary>
	/// Each copy beyond the first adds half the base, rounded down. Base 3 with quantity 3 gives 3
	/// + 1 × 2 = 5.
	/// </summary>
	int RemoveHowManyStars(int quantity)
	{
		return StarCountToRemove + (StarCountToRemove / 2 * (quantity - 1));
	}

	public override string[] GetKeywords(int quantity)
	{
		return new string[0];
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// The negated amount is given to !isPlayer, so the owner's opponent loses the stars.
		yield return game.AddFav(-RemoveHowManyStars(quantity), !isPlayer, false, false);
	}
}
