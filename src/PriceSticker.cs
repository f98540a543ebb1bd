/*
 * Displays a sticker effect's cost on the child label named Number.
 */
using Godot;

[Tool]
public partial class PriceSticker : Control
{
    public StickerEffectResource StickerResource { get; private set; }
    
    public override void _Ready()
    {
        // Only Initialize sets the resource, so this reapplies it when Initialize ran before
        // ready.
        if (StickerResource != null)
        {
            Initialize(StickerResource);
        }
    }
    
    public void Initialize(StickerEffectResource stickerResource)
    {
        StickerResource = stickerResource;
        ((Label)GetNode("Number")).Text = stickerResource.Cost.ToString();
    }
}
