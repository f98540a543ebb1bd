/// <summary>
/// Reuses StickerEffect_TRex unchanged, adding and overriding no members.
/// </summary>
public class StickerEffect_Spinosaurus : StickerEffect_TRex
{
}
