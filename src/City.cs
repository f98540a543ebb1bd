/*
 * Empty control, with no-op ready and process hooks.
 */
using Godot;
public partial class City : Control
{
	public override void _Ready()
	{
	}

	public override void _Process(double delta)
	{
	}
}
