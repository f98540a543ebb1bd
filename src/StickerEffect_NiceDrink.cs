/*
 * Nice Drink sticker, inheriting the ice cube sticker's behavior unchanged.
 */
using Godot;

public class StickerEffect_NiceDrink : StickerEffect_IceCube
{
}
