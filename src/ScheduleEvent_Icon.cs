using Godot;

/// <summary>
/// Displays a texture and an optional quantity.
/// </summary>
[Tool]
public partial class ScheduleEvent_Icon : Control
{
    /// <summary>
    /// Both are exported so the scene wires them in.
    /// </summary>
    [Export] public TextureRect TextureRect;
    [Export] public Label Quantity;
}
