/*
 * Stores a Godot object, assigned through SetBase, in the public Base field.
 */
using Godot;

public partial class DevConsoleContext : GodotObject, IDevConsoleContext
{
	public GodotObject Base;

	public void SetBase(GodotObject obj)
	{
		Base = obj;
	}
}
