using Godot;

/// <summary>
/// Added as a child to scale a target up while the mouse is over the hover root, easing back when
/// it leaves.
/// </summary>
public partial class AddHoverAnimation : Control
{
    private Control _target;
    private Vector2 _startScale;
    private Vector2 _hoverScale;
    private bool _isHovered;

    public void Initialize(Control target, Control hoverRoot, Vector2 scale)
    {
        _target = target;
        _startScale = target.Scale;
        _hoverScale = scale;

        hoverRoot.MouseEntered += () => _isHovered = true;
        hoverRoot.MouseExited += () => _isHovered = false;
    }

    public override void _Process(double delta)
    {
        var targetScale = _isHovered ? _startScale * _hoverScale : _startScale;

        // Frame-rate independent smoothing, as in the other hover effects.
        var t = Mathf.Clamp(1.0f - Mathf.Exp(-20.0f * (float)delta), 0, 1);
        _target.Scale = _target.Scale.Lerp(targetScale, t);
    }
}
