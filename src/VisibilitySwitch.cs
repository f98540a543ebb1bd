/*
 * Sets the control's visibility from an overridable condition once when the node is ready, and
 * again every frame when UpdateOnProcess is set.
 */
using Godot;

public partial class VisibilitySwitch : Control
{
    [Export] public bool UpdateOnProcess;

    protected virtual bool Condition() => true;

    public override void _Ready()
    {
        Visible = Condition();
    }

    public override void _Process(double delta)
    {
        if (!UpdateOnProcess) return;

        Visible = Condition();
    }
}
