/*
 * Writes the run's motivation into every assigned label once at _Ready, and builds a tooltip with
 * translated text from a scene.
 */
using Godot;
using static Utu;

public partial class MotivationAmount : Control
{
    [Export] public Label[] Labels;
    public int Amount { get; private set; }
    
    public override void _Ready()
    {
        UpdateAmount();
    }

    private void UpdateAmount()
    {
        foreach (Label label in Labels)
        {
            label.Text = RunInfo.Motivation.ToString();
        }
    }

    public override GodotObject _MakeCustomTooltip(string forText)
    {
        Tooltip tooltip = GD.Load<PackedScene>("res://Core/Tooltip/Tooltip.tscn").Instantiate<Tooltip>();
        // Returning null makes Godot show its default tooltip instead.
        if (tooltip.UseDefaultTooltipInstead)
            return null;
        
        tooltip.RichTextLabel.Text = Utu.Tr("MOTIVATION_TOOLTIP");

        return tooltip;
    }
}
