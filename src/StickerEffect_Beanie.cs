using Godot;

/// <summary>
/// Beanie: Get 1 raincloud token if this is second or later robo card played in a turn. Beanie counts as money.
/// </summary>
public class StickerEffect_Beanie : StickerEffect_RainCloud
{

}
