/*
 * Behaves exactly like StickerEffect_Parasol and adds no members of its own.
 */
using Godot;

public class StickerEffect_SunLounger : StickerEffect_Parasol
{
}
