using System.Linq;
using Godot;

public partial class MatchLoseScreen : Control
{
	[Export] public UITextureButton BackButton;
	[Export] public AnimationTree AnimationTree;
	[Export] private OutLineLabel UpperText;
	[Export] private OutLineLabel LowerText;
	[Export] private string _localisationKey;

	public override void _Ready()
	{
		SetText();
	}

	public void SetText()
	{
		// Closing [/p] tags are dropped and the text is split on [p]; empty pieces are discarded,
		// so "[p]A[/p][p]B[/p]" gives ["A", "B"].
		var split = Utu.Tr(_localisationKey).Replace("[/p]", "").Split("[p]", System.StringSplitOptions.RemoveEmptyEntries);
		if (split.Length == 0)
		{
			UpperText.Text = "";
			LowerText.Text = "";
			return;
		}

		// A single paragraph goes to the lower text, leaving the headline blank.
		if (split.Length == 1)
		{
			UpperText.Text = "";
			LowerText.Text = split[0];
			return;
		}

		UpperText.Text = split[0];
		// Every paragraph after the first is joined with no separator.
		LowerText.Text = string.Concat(split[1..]);
	}

	public void Appear()
	{
		Visible = true;
		// Toggling Active off then on restarts the entry animation even when the tree is already
		// active.
		AnimationTree.Active = false;
		AnimationTree.Active = true;
	}
}
