/*
 * Bundles a locale code, a Native name and an integer Index, all passed to the constructor and
 * settable afterwards.
 */
using Godot;
using Godot.Collections;

public class LocaleData
{
    public StringName Code { get; set; }
    
    public StringName Native { get; set; }
    
    public int Index { get; set; }

    public LocaleData(StringName code, StringName native, int index)
    {
        Code = code;
        Native = native;
        Index = index;
    }
}
