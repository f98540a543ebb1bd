/*
 * Mola Mola sticker, inheriting the fish sticker's behavior unchanged.
 */
using Godot;

public class StickerEffect_MolaMola : StickerEffect_Fish
{
    
}
