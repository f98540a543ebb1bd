/*
 * Behaves exactly like StickerEffect_RainCloud and adds no members of its own.
 */
using Godot;

public class StickerEffect_Thunderbolt : StickerEffect_RainCloud
{
}
