/*
 * Offsets a card's shadow texture away from the viewport centre and lifts or lowers the card by 20
 * pixels on drag and drop. The viewport rectangle is cached in a static field that every instance
 * shares.
 */
using Godot;

[Tool]
public partial class CardShadow : PanelContainer
{
    private bool _isDragging;
    private bool _isHolo;

    [Export] private TextureRect _shadow;

    private static Rect2? _viewportRect;

    public override void _Ready()
    {
        if (Engine.IsEditorHint()) return;

        _shadow.Position = new Vector2(1, 2);

        OffsetShadow();

        if (HasMeta("isHolo"))
        {
            _isHolo = (bool)GetMeta("isHolo");
        }

        _viewportRect ??= GetViewportRect();
    }

    public override void _Process(double delta)
    {
    }

    private void OffsetShadow()
    {
        _viewportRect ??= GetViewportRect();
        var viewportSize = _viewportRect.Value.Size;

        var viewportHalfSize = viewportSize / 2;

        var x = GlobalPosition.X - viewportHalfSize.X;
        var y = GlobalPosition.Y - viewportHalfSize.Y;

        // Each axis moves up to 20 pixels opposite the card's offset from the centre. For example,
        // a 1280-wide viewport has a half-width of 640, and a card at X 960 gives 320/640 = 0.5,
        // so the shadow X becomes -10.
        _shadow.Position = new Vector2(
            Mathf.Lerp(0, -Mathf.Sign(x) * 20, Mathf.Abs(x / viewportHalfSize.X)),
            Mathf.Lerp(0, -Mathf.Sign(y) * 20, Mathf.Abs(y / viewportHalfSize.Y))
        );
    }

    public void OnCardShadowDrag()
    {
        _isDragging = true;

        Position -= new Vector2(0, 20);
        // Zeroing the size lets the container shrink back to its minimum size.
        Size = Vector2.Zero;
    }

    public void OnCardShadowDrop()
    {
        _isDragging = false;
        
        _shadow.Position = new Vector2(1, 2);

        Position += new Vector2(0, 20);
        Size = Vector2.Zero;
    }
}
