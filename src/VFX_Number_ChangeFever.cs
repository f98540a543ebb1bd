/*
 * Holds exported references to an animation player and a number label.
 */
using Godot;

public partial class VFX_Number_ChangeFever : Node2D
{
	[Export] public AnimationPlayer AnimationPlayer;
	[Export] public OutLineLabel Number;
}
