public partial class StickerEffect_Quiver : StickerEffect_ArcherHat
{
}
