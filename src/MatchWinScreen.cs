using Godot;

public partial class MatchWinScreen : Control
{
	[Export] public TextureButton Button;
	[Export] public AnimationTree AnimationTree;

	public void Appear()
	{
		Visible = true;
		// Toggling Active off then on replays the entry animation each time.
		AnimationTree.Active = false;
		AnimationTree.Active = true;
	}
}
