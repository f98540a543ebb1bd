using Godot;
using System;

/// <summary>
/// Exit button for closing the application 
/// </summary>
[Tool]
public partial class ExitButton : Control, IButton {
    [Export] public Button Button;    
    public event Action Pressed;
    public override void _Ready() {
        if(Engine.IsEditorHint()){return;} //Run code only if game is actually playing
        // Closing is left to subscribers; this class only forwards the click.
        Button.Pressed += ()=>Pressed?.Invoke();
    }
}
