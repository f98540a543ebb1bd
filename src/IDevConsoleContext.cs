using Godot;

public interface IDevConsoleContext
{
    /// <summary>
    /// Takes any GodotObject, not only nodes.
    /// </summary>
    void SetBase(GodotObject obj);
}
