/*
 * Builds one collection entry: it instantiates a sticker from the cached scene, fills the labels
 * from its descriptions and places it at its texture size. Each call adds another sticker child.
 */
using Godot;
using System;

public partial class Collections_StickerContainer : Control
{
    [Export] private Control StickerContainer;
    [Export] private Control LabelContainer;
    [Export] private Control SubLabelContainer;
    [Export] private RichTextLabel Label;
    [Export] private RichTextLabel SubLabel;

    public event Action<Sticker> HoverStart;
    public event Action<Sticker> HoverEnd;

    public void Initialize(StringName stickerId, Sticker.Effect stickerEffect, bool isDiscovered)
    {
        var sticker = Card.CachedStickerScene.Instantiate<Sticker>();
        sticker.Initialize(stickerId, stickerEffect);
        // Hover events are raised again with the sticker itself as the argument, so listeners know
        // which entry is hovered.
        sticker.EventHoverStart += () => HoverStart?.Invoke(sticker);
        sticker.EventHoverStop += () => HoverEnd?.Invoke(sticker);

        int quantity = sticker.GetQuantity;
        String description = sticker.Resource.GetDescription(quantity);
        String cardSubDescription = sticker.Resource.GetCardSubDescription(quantity);

        Label.Text = description;
        SubLabel.Text = cardSubDescription;

        // The description stays hidden for undiscovered stickers, but the sub-description shows
        // whenever it has text.
        LabelContainer.Visible = isDiscovered && !String.IsNullOrEmpty(description);
        SubLabelContainer.Visible = !String.IsNullOrEmpty(cardSubDescription);
        sticker.Texture.TooltipText = string.Empty;
        sticker.TooltipText = string.Empty;

        sticker.IsOwnedByPlayer = true;
        sticker.SetEditMode(false);

        if (!isDiscovered)
        {
            sticker.Texture.Visible = false;
        }

        // The size comes from the texture even when the texture is hidden, so undiscovered entries
        // keep the same footprint.
        Vector2 size = sticker.Texture.Texture.GetSize();
        StickerContainer.AddChild(sticker);
        sticker.SetAnchorsPreset(LayoutPreset.FullRect);
        // Zero anchors after the full-rect preset pin the sticker to the top-left at a fixed size.
        // A pivot of half the size, e.g. 32,32 for a 64x64 texture, centers scaling and rotation.
        sticker.AnchorBottom = 0;
        sticker.AnchorTop = 0;
        sticker.AnchorLeft = 0;
        sticker.AnchorRight = 0;
       
        sticker.CustomMinimumSize = size;
        sticker.Size = size;
        sticker.PivotOffset = size / 2;
    }
}
