/// <summary>
/// The animation a StickerEffect is playing: StickerEffect_Activated_Animation, or none.
/// </summary>
public enum StickerEffectAnimationToken
{
    Idle,
    Activated
}
