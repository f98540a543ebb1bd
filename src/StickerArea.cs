/*
 * Plain Control sticker area that is in the shared StickerArea.Areas list only while it sits in
 * the scene tree, joining on enter and leaving on exit.
 */
using System.Collections.Generic;
using Godot;

public partial class StickerArea : Control, IStickerArea
{
    public static List<IStickerArea> Areas = new List<IStickerArea>();

    [Export] public Control                       StickerParent;
    [Export] public Control                       MouseArea;
    [Export] public Control                       VerticeArea;
    [Export] public IStickerArea.VerticeRequirement VerticeRequirement;

    public IStickerArea.VerticeRequirement VerticeRequirementForStickers => VerticeRequirement;

    /// <summary>
    /// Interface callers get this control itself for any export left unassigned, so one node can
    /// fill all three roles; the public fields themselves can still be null.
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
