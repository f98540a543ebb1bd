/*
 * Lowers a candy cost by a set amount per copy of the sticker. The sticker itself costs nothing
 * and hides its effect label on the card.
 */
using Godot;
using System;


public class StickerEffect_Candy : StickerEffectResource
{
    public int ReducedCandyCost => int.Parse(Data.Parameters[0]);

    public override bool HideEffectLabelInCard => true;
    public override int CandyCost => 0;
    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_CANDY", ReducedCandyCost * quantity);
    }

    public override string[] GetKeywords(int quantity)
    {
        return Array.Empty<string>();
    }
}
