using Godot;

public static class KeyCodeConverter
{
    /// <summary>
    /// The readable name of a Godot Key code, e.g. 65 gives "A".
    /// </summary>
    public static string GetKeyName(int keyCode)
    {
        return OS.GetKeycodeString((Key)keyCode);
    }
}
