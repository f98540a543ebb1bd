using Godot;

[Tool]
public partial class Button_LetsGo : Control
{
	/// <summary>
	/// The button (set by .tscn).
	/// </summary>
	[Export] private Button _button = null;

	/// <summary>
	/// Raised only in-game; in the editor, _Ready returns before the inner button's Pressed is
	/// connected.
	/// </summary>
	public event System.Action Pressed;

	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
		// This is required for _Ready() to run in-editor, but will make it run at start in-game as well
		if (Engine.IsEditorHint()) return;

		// Raise Pressed (and so every callback subscribed to it) when this button is pressed
		_button.Pressed += () => Pressed?.Invoke();
	}
}
