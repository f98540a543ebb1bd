/*
 * A coin control that can show a multiplier label and tells listeners when the mouse enters or
 * leaves it. Godot's mouse signals, connected in _Ready, drive the handlers, which keep IsHovered
 * current and raise the hover events. Its tooltip comes from a shared tooltip scene.
 */
using Godot;
using System;

public partial class Coin : Control, IHoverable
{
    public event Action EventHoverStart;
    public event Action EventHoverStop;

    [Export]
    Label[] _label;

    public bool IsHovered { get; private set; } = false;
    public int Amount { get; private set; }

    public void Initialize(int amount)
    {
        Amount = amount;

        // Labels change only for amounts above one, e.g. 3 shows "x3"; otherwise they keep their
        // scene state.
        if (Amount > 1)
        {
            foreach (var label in _label)
            {
                label.Text = $"x{amount}";
                label.Visible = true;
            }
        }
    }

    public override void _Ready()
    {
        Connect(Control.SignalName.MouseEntered, new Callable(this, MethodName.OnMouseEntered));
        Connect(Control.SignalName.MouseExited, new Callable(this, MethodName.OnMouseExited));
    }

    public override GodotObject _MakeCustomTooltip(string forText)
    {
        // A fresh tooltip is instantiated from the scene on every request.
        var tooltip = GD.Load<PackedScene>("res://Core/Tooltip/Tooltip.tscn").Instantiate<Tooltip>();

        // Returning null lets Godot fall back to its built-in tooltip.
        if(tooltip.UseDefaultTooltipInstead) return null;

        tooltip.RichTextLabel.Text = forText;            
        return tooltip;
    }

    public void OnMouseEntered()
    {
        IsHovered = true;
        EventHoverStart?.Invoke();
    }

    public void OnMouseExited()
    {
        IsHovered = false;
        EventHoverStop?.Invoke();
    }
}
