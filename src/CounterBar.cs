/*
 * Uses the exported container, or falls back to the child named HBoxContainer.
 */
using Godot;

public partial class CounterBar : Control
{
	[Export] public Control Container;

	public override void _Ready()
	{
		// The cast leaves Container null if that child isn't an HBoxContainer.
		if (Container is null) Container = GetNode("HBoxContainer") as HBoxContainer;
	}
}
