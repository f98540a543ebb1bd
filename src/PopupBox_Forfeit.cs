/*
 * Yes/no forfeit confirmation. The yes button raises ConfirmationResult with true and the no
 * button with false.
 */
using System;
using Godot;

[Tool]
public partial class PopupBox_Forfeit : Control
{
    [Export] private BaseButton  _yes = null;
    [Export] private BaseButton  _no  = null;

    public event Action<bool> ConfirmationResult;

    public override void _Ready()
    {
        // There is no editor check here, so the handlers are wired in the editor too.
        _yes.Pressed += OnYesPressed;
        _no.Pressed += OnNoPressed;
    }

    void OnYesPressed()
    {
        ConfirmationResult?.Invoke(true);
    }

    void OnNoPressed()
    {
        ConfirmationResult?.Invoke(false);
    }
}
