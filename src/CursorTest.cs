/*
 * Swaps the arrow mouse cursor for an exported texture when the control becomes ready.
 */
using Godot;
using System.Runtime.CompilerServices;

public partial class CursorTest : Control
{
	[Export] public Texture2D CursorTexture;
	/// <summary>
	/// Offset of the click point within the texture, in pixels.
	/// </summary>
	[Export] public Vector2 CursorHotspot;

	public override void _Ready()
	{
		Input.SetCustomMouseCursor(CursorTexture, Input.CursorShape.Arrow, CursorHotspot);
	}
}
