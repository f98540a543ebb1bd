using Godot;

[Tool]
public partial class CardCancelButton : Control
{
    [Export] public TextureButton TextureButton;

    /// <summary>
    /// Static, so every instance writes the same flag; the last enter or exit event across all
    /// buttons wins.
    /// </summary>
    public static bool IsHovered { get; private set; } = false;

    public override void _Ready()
    {
        TextureButton.Connect(TextureButton.SignalName.MouseEntered, new Callable(this, MethodName.OnMouseEnteredButton));
        TextureButton.Connect(TextureButton.SignalName.MouseExited, new Callable(this, MethodName.OnMouseExitedButton));
    }

    private void OnMouseEnteredButton()
    {
        IsHovered = true;
    }
    
    private void OnMouseExitedButton()
    {
        IsHovered = false;
    }
}
