/*
 * Forwards presses of the two exported buttons as the Apply and Revert events at runtime.
 */
using System;
using Godot;

[Tool]
public partial class PopupBox_ApplySettings : Control
{
	[Export] private Button _apply;
	[Export] private Button _revert;

	public event Action Apply;
	public event Action Revert;
	
	public override void _Ready()
	{
		// Instances in the editor skip the wiring, so no events fire there.
		if (Engine.IsEditorHint())
		{
			return;
		}
		
		_apply.Pressed += () => Apply?.Invoke();
		_revert.Pressed += () => Revert?.Invoke();
	}

}
