using Godot;
using System;

///<summary>
///Button for the shop.
///</summary>

[Tool]
public partial class ShopButton : Control, IButton {
    [Export] public Button Button;
    public event Action Pressed;
    public override void _Ready() {
        // Without this guard, editing the scene would subscribe handlers inside the editor.
        if(Engine.IsEditorHint()){return;} //Run code only if game is actually playing
        Button.Pressed += ()=>Pressed?.Invoke();
    }
}
