/*
 * Plays the chest animation and returns a coroutine that yields once per step until the
 * AnimationPlayer stops playing.
 */
using System.Collections;
using Godot;

[Tool]
public partial class TreasureChest : Control
{
    private readonly StringName _animationName = "TreasureChest_Animation";

    [Export]
    public AnimationPlayer AnimationPlayer;

    public IEnumerator PlayAnimation()
    {
        AnimationPlayer.Play(_animationName);

        while (AnimationPlayer.IsPlaying())
        {
            yield return null;
        }
    }
}
