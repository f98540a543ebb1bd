/*
 * Plays named appear and disappear clips on an exported AnimationPlayer whose speed comes from the
 * game speed setting at ready, and lets coroutines wait until playback ends.
 */
using Godot;
using System.Collections;

public partial class TextAnimation : Control, IAnimation
{
	[Export] public AnimationPlayer AnimationPlayer;
	[Export] public string AppearAnimation = "HypeText_Appear_Animation";
	[Export] public string DisappearAnimation = "HypeText_Disappear_Animation";
	/// <summary>
	/// Subclasses can override this to change the appear clip.
	/// </summary>
	virtual protected string Appear => AppearAnimation;

	public override void _Ready()
	{
		AnimationPlayer.SpeedScale = GameSettings.Instance.GameSpeed;
	}

	public void Play_Appear()
	{
		AnimationPlayer.Play(Appear);
	}

	public void Play_Disappear()
	{
		AnimationPlayer.Play(DisappearAnimation);
	}

    public IEnumerator WaitUntilFinished()
    {
        // Finishes at once if nothing is playing.
        while (AnimationPlayer.IsPlaying())
        {
            yield return null;
        }
        yield break;
    }
}
