using Godot;
using System;

[Tool]
public partial class BackButton : InteractableControl, IButton {
    [Export] public TextureButton Button;
    public event Action Pressed;
    public override void _Ready() {
        // [Tool] also runs this in the editor; skip wiring presses there.
        if (Engine.IsEditorHint()) {
            return;
        }

        Button.Pressed += () => {
            Pressed?.Invoke();
        };
    }
}
