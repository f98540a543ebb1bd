/*
 * Node that drives CoroutineRunner each frame with the process delta and clears all its coroutines
 * when disposed.
 */
using Godot;

public partial class CoroutineSystem : Control
{
    public override void _Ready()
    {
        CoroutineRunner.Start();
    }

    public override void _Process(double delta)
    {
        CoroutineRunner.Update(delta);
    }

    protected override void Dispose(bool disposing)
    {
        CoroutineRunner.Clear();
        base.Dispose(disposing);
    }
}
