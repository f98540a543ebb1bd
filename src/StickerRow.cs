/*
 * Builds one row pairing a newly made sticker with its count, then sizes the sticker to its
 * texture.
 */
using Godot;

public partial class StickerRow : HBoxContainer
{
    [Export]
    public Control StickerContainer;

    [Export]
    public Label CountLabel;

    public void Initialize(string stickerId, Sticker.Effect effect, int count)
    {
        var sticker = Card.CachedStickerScene.Instantiate<Sticker>();
        sticker.Initialize(stickerId, effect);

        StickerContainer.AddChild(sticker);

        CountLabel.Text = count.ToString();

        // The row's minimum size is taken from the sticker before it is resized. The pivot sits at
        // the texture's centre.
        CustomMinimumSize = sticker.Size;
        var textureSize = sticker.Texture.Texture.GetSize();
        sticker.CustomMinimumSize = textureSize;
        sticker.Size = textureSize;
        sticker.PivotOffset = textureSize / 2f;
    }
}
