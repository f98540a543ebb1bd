/*
 * Plays the wipe-in and wipe-out animations as enumerators that yield null each frame until the
 * AnimationPlayer stops. If the requested animation is already current after an earlier play, the
 * caller only waits for it to finish, without restarting it or replaying the sound. PlayAnimation
 * blocks mouse input and shows the control, and only the out path hides it and lets input through
 * again.
 */
using System.Collections;
using Godot;

[Tool]
public partial class TransitionWipeScreen : Control
{
    public readonly string AnimationIn = "Transition_In_Animation";
    public readonly string AnimationOut = "Transition_Out_Animation";

    [Export]
    public AnimationPlayer AnimationPlayer;
    private bool _hasPlayedOnce;

    public override void _Ready()
    {
        _hasPlayedOnce = false;
    }

    public IEnumerator PlayInAnimation()
    {
        // Before any play _hasPlayedOnce is false, so this check cannot match a leftover
        // CurrentAnimation.
        if (_hasPlayedOnce && AnimationPlayer.CurrentAnimation == AnimationIn)
        {
            while (AnimationPlayer.IsPlaying())
                yield return null;

            yield break;
        }

        MusicManager.PlaySound("UI_TransitionScreen_Start");
        yield return PlayAnimation(AnimationIn);
    }

    public IEnumerator PlayOutAnimation()
    {
        if (_hasPlayedOnce && AnimationPlayer.CurrentAnimation == AnimationOut)
        {
            while (AnimationPlayer.IsPlaying())
                yield return null;

            yield break;
        }

        MusicManager.PlaySound("UI_TransitionScreen_Finish");
        yield return PlayAnimation(AnimationOut);

        // The control is hidden only after the out animation ends, so it keeps blocking clicks
        // until then.
        Visible = false;
        MouseFilter = MouseFilterEnum.Ignore;
    }

    public IEnumerator PlayAnimation(string name)
    {
        MouseFilter = MouseFilterEnum.Stop;

        // Stopping before playing, then seeking to 0 with update true, restarts the animation from
        // its first frame even if it was mid-play.
        AnimationPlayer.Stop();
        AnimationPlayer.Play(name);
        AnimationPlayer.Seek(0, true);
        Visible = true;

        _hasPlayedOnce = true;

        yield return null; //allow animation to start and update it's IsPlaying() status

        while (AnimationPlayer.IsPlaying())
            yield return null;
    }
}
