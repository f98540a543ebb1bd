/*
 * Holds only the size of a cost cut and its description; the class has no Resolve step of its own.
 */
using Godot;

public class StickerEffect_BowTie : StickerEffectResource
{
    public int CostsHowMuchLess => int.Parse(Data.Parameters[0]);
    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_BOWTIE", CostsHowMuchLess * quantity, CostsHowMuchLess * quantity);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "fever mult" };
    }
}
