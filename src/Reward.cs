/*
 * Turns a label into a clickable reward entry. Hover state, tracked from the mouse enter and exit
 * signals, gates a left-button release. That release consumes the input and raises Selected with
 * the entry stored by Initialize.
 */
using System;

using Godot;

public partial class Reward : Control
{
    [Export]
    public Label Label;

    public event Action<RewardPoolRepository.RewardPoolRepositoryEntry> Selected;

    private RewardPoolRepository.RewardPoolRepositoryEntry _reward;
    private bool _isHovered;

    public override void _Ready()
    {
        Connect(Control.SignalName.MouseEntered, new Callable(this, MethodName.OnMouseEntered));
        Connect(Control.SignalName.MouseExited, new Callable(this, MethodName.OnMouseExited));
    }

    void OnMouseEntered() => _isHovered = true;
    void OnMouseExited() => _isHovered = false;

    public override void _Input(InputEvent @event)
    {
        if (_isHovered)
        {
            if (@event is InputEventMouseButton me)
            {
                // Fires on release, not press, and any other button or event passes through
                // unhandled.
                if (!me.Pressed && me.ButtonIndex == MouseButton.Left)
                {
                    GetViewport().SetInputAsHandled();
                    Selected?.Invoke(_reward);
                }
            }
        }
    }

    public void Initialize(RewardPoolRepository.RewardPoolRepositoryEntry reward)
    {
        _reward = reward;
        // A null RewardId shows as empty text.
        Label.Text = _reward.RewardId ?? "";
    }
}
