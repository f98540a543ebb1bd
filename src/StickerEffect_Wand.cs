/*
 * Gives stars equal to the parameter times quantity times the number of stickers on the card. The
 * card description previews both the per-sticker amount and the total.
 */
using Godot;
using System.Collections;

public partial class StickerEffect_Wand : StickerEffectResource, IResolvable
{
	protected int GainHowManyStarsForEachSticker => int.Parse(Data.Parameters[0]);

	public override string GetDescription(int quantity)
	{
        return Utu.Tr("STICKER_WAND", GainHowManyStarsForEachSticker * quantity);
    }

	public override string GetCardDescription(int quantity, Card card)
	{
		// With a parameter of 1, quantity 2 and 4 stickers, the text shows 2 per sticker and 8 in
		// total.
		return Utu.Tr("STICKER_WAND_CARD", GainHowManyStarsForEachSticker * quantity, GainHowManyStarsForEachSticker * quantity * card.GetStickerCount());
	}

	public override string[] GetKeywords(int quantity)
	{
		return new string[] {  };
	}

	public IEnumerator Resolve(Game game, bool isPLayer, int quantity, Card card)
	{
        yield return game.AddFav(GainHowManyStarsForEachSticker * quantity * card.GetStickerCount(), isPLayer);
    }
}
