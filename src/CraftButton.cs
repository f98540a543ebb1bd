using Godot;
using System;

/// <summary>
/// Button for accessing the crafting tables
/// </summary>

[Tool]
public partial class CraftButton : Control, IButton {
    [Export] public Button Button;
    public event Action Pressed;
    public override void _Ready() {
        // [Tool] also runs _Ready in the editor, hence this guard.
        if(Engine.IsEditorHint()){return;} //Run code only if game is actually playing
        // Button must be set in the inspector; unheard clicks are dropped.
        Button.Pressed += ()=>Pressed?.Invoke();

    }
}
