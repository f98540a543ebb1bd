using Godot;

public interface ISave
{
    /// <summary>
    /// The node's state as one line of the save file; null saves nothing.
    /// </summary>
    Godot.Collections.Dictionary<string, Variant> Save();
}
