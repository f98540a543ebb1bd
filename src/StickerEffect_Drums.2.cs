/*
 * Reuses the Guitar2 behaviour and only rewrites the text, giving the repeat count as quantity
 * minus one. Quantity 4 says 3 repeats, and quantity 2 uses the single-repeat wording.
 */
using Godot;

public class StickerEffect_Drums : StickerEffect_Guitar2
{
public override string GetDescription(int quantity)
	{
		if (quantity > 2)
			return Utu.Tr("STICKER_DRUMS_REPEAT", GainHowManyStarsPerCombo, quantity - 1);
		if (quantity == 2)
			return Utu.Tr("STICKER_DRUMS_REPEATONCE", GainHowManyStarsPerCombo);
		return Utu.Tr("STICKER_DRUMS", GainHowManyStarsPerCombo);
	}
}
