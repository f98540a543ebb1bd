/*
 * Each frame, moves this control onto a target's global position; TargetControl wins when both
 * targets are set.
 */
using Godot;

public partial class VFX_Dragon_Fire : Control
{
	public Node2D Target2D;
	public Control TargetControl;
	public override void _Process(double delta)
	{
		if (Target2D != null)
			GlobalPosition = Target2D.GlobalPosition;
		if (TargetControl != null)
			GlobalPosition = TargetControl.GlobalPosition;
	}
}
