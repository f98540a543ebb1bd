/*
 * ScrollContainer form of a sticker area: while in the scene tree it joins StickerArea.Areas
 * through the interface's default method, sharing that list with plain areas.
 */
using System.Collections.Generic;
using Godot;

public partial class StickerAreaScrollContainer : ScrollContainer, IStickerArea
{
    public static HashSet<IStickerArea> Areas = new();

    [Export] public Control                       StickerParent;
    [Export] public Control                       MouseArea;
    [Export] public Control                       VerticeArea;
    [Export] public IStickerArea.VerticeRequirement VerticeRequirement;

    public IStickerArea.VerticeRequirement VerticeRequirementForStickers => VerticeRequirement;

    /// <summary>
    /// Unassigned exports fall back to the container itself when read through the interface, while
    /// the public fields keep whatever was set, possibly null.
    /// </summary>
    Control IStickerArea.StickerParent => StickerParent ?? this;
    Control IStickerArea.VerticeArea   => VerticeArea   ?? this;
    Control IStickerArea.MouseArea     => MouseArea     ?? this;

    public override void _EnterTree()
    {
        (this as IStickerArea).RegisterStickerArea();
    }

    public override void _ExitTree()
    {
        (this as IStickerArea).UnregisterStickerArea();
    }
}
