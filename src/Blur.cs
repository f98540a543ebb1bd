/*
 * Tracks whether the mouse is over this overlay, hides the overlay when the left button is
 * released over it, and lets the exported hand process input only while the overlay is visible.
 */
using Godot;

public partial class Blur : TextureRect
{
    public bool IsHovered { get; private set; } = false;

    [Export]
    private Hand _hand;

    public override void _Ready()
    {
        Connect("mouse_entered", new Callable(this, nameof(OnMouseEntered)));
        Connect("mouse_exited", new Callable(this, nameof(OnMouseExited)));
        VisibilityChanged += OnVisibilityChanged;
    }

    private void OnVisibilityChanged()
    {
        // Hand input follows visibility, so hiding the overlay on click also turns hand input off.
        _hand.SetProcessInput(Visible);
    }

    private void OnMouseEntered()
    {
        IsHovered = true;
    }

    private void OnMouseExited()
    {
        IsHovered = false;
    }

    public override void _Input(InputEvent @event)
    {
        if (IsHovered)
        {
            if (@event is InputEventMouseButton mouseEvent && mouseEvent.Pressed == false && mouseEvent.ButtonIndex == MouseButton.Left)
            {
                Visible = false;
                // Marking the release handled stops other nodes from also reacting to it.
                GetViewport().SetInputAsHandled();
            }
        }
    }
}
