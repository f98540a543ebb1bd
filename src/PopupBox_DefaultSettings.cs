/*
 * Asks how to restore default settings. Each of three buttons raises its own event: DefaultAll,
 * DefaultThese or Back. The handlers are wired only outside the editor.
 */
using System;
using Godot;

[Tool]
public partial class PopupBox_DefaultSettings : Control
{
    [Export] private Button         _applyAll    = null;
    [Export] private Button         _applyThese  = null;
    [Export] private Button         _back        = null;
    [Export] private RichTextLabel  _label       = null;

    public event Action DefaultAll;
    public event Action DefaultThese;
    public event Action Back;

    public override void _Ready()
    {
        if (Engine.IsEditorHint())
            return;

        _applyAll.Pressed   += () => DefaultAll?.Invoke();
        _applyThese.Pressed += () => DefaultThese?.Invoke();
        _back.Pressed       += () => Back?.Invoke();
        return;
    }

    /// <summary>
    /// Call this before showing the popup. The header fills both the translated message and the
    /// text of the reset-these button.
    /// </summary>
    public void Initialize(string header)
    {
        _label.Text = Utu.Tr("SETTINGSMENU_CONFIRMATIONPOPUP_CONTEXTUAL", header);
        _applyThese.Text = Utu.Tr("SETTINGSMENU_CONFIRMATIONPOPUP_CONTEXTUAL_BUTTON_RESET", header);
    }
}
