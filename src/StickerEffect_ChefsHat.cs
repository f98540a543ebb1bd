/*
 * Describes a candy cost cut of the first parameter times quantity; this class only supplies its
 * text and keywords, with no resolve step.
 */
using Godot;
using System;

public class StickerEffect_ChefsHat : StickerEffectResource
{

	public int CostLess => Int32.Parse(Data.Parameters[0]);

	public override string GetDescription(int quantity)
	{
		return Utu.Tr("STICKER_CHEFSHAT", CostLess * quantity);
	}

	public override string[] GetKeywords(int quantity)
	{
		return System.Array.Empty<string>();
	}
}
