/// <summary>
/// Palm Tree sticker, inheriting the parasol sticker's behavior unchanged.
/// </summary>
public class StickerEffect_PalmTree : StickerEffect_Parasol
{
    
}
