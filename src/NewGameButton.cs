using Godot;
using System;

/// <summary>
/// Button to create a new game
/// </summary>
[Tool]
public partial class NewGameButton : Control {
    [Export] public Button Button;    
    public event Action Pressed;
    public override void _Ready() { 
        if(Engine.IsEditorHint()){return;} //Run code only if game is actually playing
        // Button must be assigned in the inspector, or this throws at startup.
        Button.Pressed += ()=>Pressed?.Invoke();
    }
}
