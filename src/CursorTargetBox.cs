/*
 * Turns the end color of a gradient target box red while the pointer is over it, and back to white
 * when the pointer leaves.
 */
using Godot;

public partial class CursorTargetBox : Control
{
    [Export] private TextureRect _textureRect;

    public override void _Ready()
    {
        // The deep copy gives this box its own gradient, so recoloring it does not change other
        // boxes that share the same texture resource.
        _textureRect.Texture = _textureRect.Texture.Duplicate(true) as Texture2D;
        _textureRect.Connect(SignalName.MouseEntered, Callable.From(OnMouseEntered));
        _textureRect.Connect(SignalName.MouseExited, Callable.From(OnMouseExited));
    }
    
    private void OnMouseEntered()
    {
        if (_textureRect.Texture is GradientTexture2D gradientTexture2D)
        {
            gradientTexture2D.Gradient.SetColor(0, Colors.Black);
            gradientTexture2D.Gradient.SetColor(1, Colors.Red);
        }
    }
    
    private void OnMouseExited()
    {
        if (_textureRect.Texture is GradientTexture2D gradientTexture2D)
        {
            gradientTexture2D.Gradient.SetColor(0, Colors.Black);
            gradientTexture2D.Gradient.SetColor(1, Colors.White);
        }
    }
}
