using Godot;
using System;

/// <summary>
/// Button for the settings menu.
/// </summary>
[Tool]
public partial class SettingsButton : Control {
    
    [Export] public Button Button;    
    public event Action Pressed;
    
    public override void _Ready(){
        if(Engine.IsEditorHint()){return;} //Run code only if game is actually playing
        // The lambda reads Pressed at click time, so later subscribers are included.
        Button.Pressed += ()=>Pressed?.Invoke();
    }
}
