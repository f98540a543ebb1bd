/// <summary>
/// Inherits all behavior of StickerEffect_IceCube unchanged, under its own distinct sticker type.
/// </summary>
public class StickerEffect_Popsicle :
    StickerEffect_IceCube
{
}
