/*
 * Grants favour reduced by the current fever multiplier for each sticker, never going below zero.
 */
using System.Collections;
using Godot;

public class StickerEffect_Sloth : StickerEffectResource, IResolvable
{
	protected int GainHowManyFav => int.Parse(Data.Parameters[0]);
				
	public override string GetDescription(int quantity)
	{
		// A single sticker, or a quantity of zero or less, uses the singular text.
		if (quantity <= 1)
		{
			return Utu.Tr("STICKER_SLOTH", GainHowManyFav * quantity);	
		}
		else
		{
			return Utu.Tr("STICKER_SLOTH_MULTIPLE", GainHowManyFav * quantity, quantity);
		}
	}

	public override string[] GetKeywords(int quantity)
	{
		return new[] { KeywordLibrary.FeverMultiplier_Id };
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// The multiplier is subtracted once per sticker: base 5, multiplier 2 and quantity 2 give
		// 10 - 4 = 6. A multiplier above the base clamps to 0.
		var howMuchToGain = GainHowManyFav * quantity - quantity * game.FeverBar.FeverMultiplier; 
		howMuchToGain = Mathf.Max(0, howMuchToGain);
		yield return game.AddFav(howMuchToGain, isPlayer);
	}
}
