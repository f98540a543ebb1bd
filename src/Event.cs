using Godot;

/// <summary>
/// One event slot of the top bar's calendar.
/// </summary>
public partial class Event : Control
{
	[Export]
	private Control _rotationRoot;
	[Export]
	private TextureRect _texture;
	[Export]
	private Control _past;
	[Export]
	private Control _present;
	[Export]
	private Control _upcoming;

	public EState State { get; private set; }

	public void Initialize(CoreLoopSectionState section, EState state, float rotation)
	{
		State = state;
		_past.Visible     = state == EState.Past;
		_present.Visible  = state == EState.Present;
		_upcoming.Visible = state == EState.Upcoming;
		_texture.Texture  = section.GetEventTexture();
		TooltipText       = section.GetEventTooltip();
		// Containers reset the rotation of their direct children, so the tilt goes on an inner node.
		_rotationRoot.Rotation = rotation;
	}

	public enum EState
	{
		Past,
		Present,
		Upcoming,
	}
}
