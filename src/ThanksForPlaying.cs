/*
 * Shows the closing screen: Appear returns a coroutine that starts its animation and yields each
 * step until playback stops.
 */
using Godot;
using System.Collections;

public partial class ThanksForPlaying : Control
{
	[Export] public Button LetsGo;
	[Export] public AnimationPlayer AnimationPlayer;


	public IEnumerator Appear()
	{
		return PlayAnimation("Notepad_Appear_Animation");
	}

	private IEnumerator PlayAnimation(string name)
	{
		AnimationPlayer.Play(name);

		while (AnimationPlayer.IsPlaying())
		{
			yield return null;
		}
	}
}
