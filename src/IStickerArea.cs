/*
 * Declares the controls and vertex rule a sticker area exposes, plus default methods that add or
 * remove the implementer in the shared StickerArea.Areas list.
 */
using Godot;

public interface IStickerArea
{
    public enum VerticeRequirement
    {
        Single,
        Quarter,
        All
    }

    VerticeRequirement VerticeRequirementForStickers { get; }

    Control StickerParent { get; }
    Control VerticeArea { get; }
    Control MouseArea { get; }

    public void RegisterStickerArea()
    {
        StickerArea.Areas.Add(this);
    }

    public void UnregisterStickerArea()
    {
        StickerArea.Areas.Remove(this);
    }
}
