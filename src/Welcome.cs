using Godot;
using System.Collections;

/// <summary>
/// The welcome screen that shows the "Notepad" message.
/// </summary>
public partial class Welcome : Control
{
    /// <summary>
    /// The button to dismiss the "Notepad" message.
    /// </summary>
    [Export]
    public Button LetsGo = null!;
    /// <summary>
    /// The animation player that controls the shader/visibility animations of the
    /// "Notepad" and background nodes in this scene.
    /// </summary>
    [Export]
    public AnimationPlayer? AnimationPlayer;

    /// <summary>
    /// Make the requisite UI elements appear (jiggle into view).
    /// </summary>
    /// <returns>An enumerator that runs until the animation has finished.</returns>
    public IEnumerator Appear()
    {
        // Finishes only when AnimationPlayer stops playing, so a looping animation here would
        // never end.
        return PlayAnimation("Notepad_Appear_Animation");
    }

    /// <summary>
    /// Yields once per frame until the player stops, so a caller can wait for the animation to end.
    /// </summary>
    private IEnumerator PlayAnimation(string name)
    {
        AnimationPlayer!.Play(name);
        while (AnimationPlayer.IsPlaying())
        {
            yield return null;
        }
    }
}
