/*
 * Neck Tie sticker: holds a cost reduction that is multiplied by quantity. It only supplies text
 * and has no resolve step of its own.
 */
using Godot;

public class StickerEffect_NeckTie : StickerEffectResource
{
    public int CostsHowMuchLess
    {
        get { return int.Parse(this.Data.Parameters[0]); }
    }

    public override string GetDescription(int quantity)
    {
        // The same scaled value fills both placeholders.
        return Utu.Tr("STICKER_NECKTIE", CostsHowMuchLess * quantity, CostsHowMuchLess * quantity);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] {"fever mult"};
    }
}
