/*
 * Label that rewrites its text every frame with the engine's current frames per second.
 */
using Godot;

public partial class FPSLabel : Label
{
    public override void _Process(double delta)
    {
        Text = $"FPS: {Godot.Engine.GetFramesPerSecond()}";
    }
}
