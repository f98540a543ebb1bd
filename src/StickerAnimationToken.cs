/// <summary>
/// The animation a Sticker is playing: Sticker_Activated_Animation,
/// Sticker_Activated_Lucky_Animation, Sticker_Hatch_Animation, or none.
/// </summary>
public enum StickerAnimationToken
{
    Idle,
    Activated,
    Activated_Lucky,
    Hatch
}
