/*
 * Names a progress value that animated entries' T is checked against.
 */
using Godot;

[GlobalClass]
public partial class CurveCheckpoint : Resource
{
	[Export] public double T;
	[Export] public string Name;
}
