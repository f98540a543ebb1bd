/*
 * Shows a reward popup as a coroutine. It sets the texture and every label, plays the appear
 * animation, and waits for a pressed input. Then it plays the press animation alongside the top
 * bar's motivation animation.
 */
using System.Collections;
using Godot;

public partial class Panel_Overlay : Panel
{
    [Export] public TopBar TopBar;
    [Export] public AnimationPlayer AnimationPlayer;
    [Export] public TextureRect RewardTexture;
    [Export] public Label[] Text;

    /// <summary>
    /// Set by _Input on any pressed event. ShowReward clears it just before waiting, so presses
    /// during the appear animation are ignored.
    /// </summary>
    bool _hasInput;

    public override void _Input(InputEvent @event)
    {
        if (@event.IsPressed())
        {
            _hasInput = true;
        }
    }


    public IEnumerator ShowReward(Texture2D texture2D, string text)
    {
        Visible = true;
        RewardTexture.Texture = texture2D;
        foreach (var t in Text)
        {
            t.Text = text;
        }
        AnimationPlayer.Play("Playground_Reward_Appear_Animation");
        AnimationPlayer.Queue("Playground_Reward_Idle_Animation");
        // Because idle is queued after appear, this loop ends once playback moves on to idle or
        // stops.
        while (AnimationPlayer.IsPlaying() && AnimationPlayer.CurrentAnimation == "Playground_Reward_Appear_Animation")
            yield return null;

        _hasInput = false;
        while(_hasInput == false)
            yield return null;

        yield return CoroutineRunner.WaitAll(TopBar.AnimateMotivationGained(RewardTexture, true), PlayPressAnimation());
        IEnumerator PlayPressAnimation()
        {
            AnimationPlayer.Play("Playground_Reward_Press_Animation");
            while (AnimationPlayer.IsPlaying())
                yield return null;
        }
    }
}
