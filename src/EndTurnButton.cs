/*
 * End-turn button whose show and hide act on the surrounding container, and whose disabled state
 * also recolors its text.
 */
using Godot;

public partial class EndTurnButton : UIButton
{
    [Export]
    public Control ParentContainer { get; set; }
    [Export]
    public RichTextLabel TextLabel { get; set; }

    [Export]
    private Color _disableColor = new Color(0xd6acffff);

    /// <summary>
    /// Hides ParentContainer rather than the button, so the whole surrounding layout disappears.
    /// </summary>
    public void Hide()
    {
        ParentContainer.Visible = false;
    }

    public void SetDisable(bool disabled)
    {
        Disabled = disabled;
        
        if(disabled)
            TextLabel.AddThemeColorOverride("default_color", _disableColor);
        else
            TextLabel.AddThemeColorOverride("default_color", Colors.White);
    }

    public void Show()
    {
        ParentContainer.Visible = true;
    }
}
