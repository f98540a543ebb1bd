using Godot;
using System;
using System.Collections;

public partial class SuddenShowdown_Start : Control
{
	[Export] public AnimationPlayer AnimPlayer;
	[Export] OutLineLabel UpperText;
	[Export] OutLineLabel LowerText;
	[Export] string _localisationKey;

	void SetText()
	{
		// The text is split on [p] markers after dropping [/p]; empty pieces are discarded, so
		// "[p]A[p]B[p]C" gives upper "A" and lower "BC".
		var split = Utu.Tr(_localisationKey).Replace("[/p]", "").Split("[p]", StringSplitOptions.RemoveEmptyEntries);
		if (split.Length == 0)
		{
			UpperText.Text = "";
			LowerText.Text = "";
			return;
		}
		if (split.Length == 1)
		{
			UpperText.Text = "";
			LowerText.Text = split[0];
			return;
		}
		UpperText.Text = split[0];
		LowerText.Text = string.Concat(split[1..]);
	}

	public IEnumerator Appear()
	{
		Visible = true;
		SetText();

		// Stopping first restarts the animation from its beginning if Appear runs again while it
		// is still playing.
		AnimPlayer.Stop();
		AnimPlayer.Play("SuddenShowdown_Start_Animation");
		while (AnimPlayer.IsPlaying()) yield return null;
		Visible = false;
	}
}
