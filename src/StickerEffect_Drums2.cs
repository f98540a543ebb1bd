/*
 * Adds nothing to StickerEffect_Guitar, so it behaves exactly like it.
 */
using Godot;

public class StickerEffect_Drums2 : StickerEffect_Guitar
{
	
}
