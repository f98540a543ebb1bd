/*
 * Holds the skip-tutorial popup's text, buttons and animations. Appear and Disappear are
 * coroutines that yield until the current AnimationPlayer clip has ended.
 */
using Godot;
using System.Collections;

public partial class PopupBox_SkipTutorial : Control
{
    [Export]
    public RichTextLabel Text;

    [Export]
    public Button Accept;

    [Export]
    public Button Decline;

    [Export]
    private AnimationPlayer AnimationPlayer;

    public IEnumerator Appear()
    {
        this.Visible = true;
        AnimationPlayer.Play("TextBox_Appear_Animation");
        while (AnimationPlayer.IsPlaying())
            yield return null;
        // Idle starts only after the appear clip has finished, so it never cuts that clip short.
        AnimationPlayer.Play("TextBox_Idle_Animation");
    }

    public IEnumerator Disappear()
    {
        AnimationPlayer.Play("TextBox_Disappear_Animation");
        while (AnimationPlayer.IsPlaying())
            yield return null;
        this.QueueFree();
    }
}
