/*
 * Shows one unowned shop sticker in a bag with its price, and rebuilds that content in Initialize,
 * which must run before _Input or _Process because both read the sticker. A left click on the
 * hovered bag moves the sticker under the cursor and starts its drag. The sticker's drag events
 * hide and reshow the bag and are passed on outward. Hovering the bag or the sticker drives a
 * smoothed scale-up and a StartHover event that fires once per hover. On purchase the bag unhooks
 * from the sticker, raises StickerPurchased and frees itself.
 */
using Godot;
using System;

public partial class StickerBag : Control
{
    [Export] public PriceSticker Price;
    [Export] public Control Container;

    public bool IsHovered { get; private set; }
    public bool IsBagOrStickerHovered { get; private set; }

    public event Action StartDrag;
    public event Action StartHover;
    public event Action StopDrag;
    public event Action StickerPurchased;

    private Sticker _sticker;
    private bool _isPurchased;

    public override void _Ready()
    {
        Connect("mouse_entered", new Callable(this, nameof(OnMouseEntered)));
        Connect("mouse_exited", new Callable(this, nameof(OnMouseExited)));
    }

    public override void _Input(InputEvent @event)
    {
        if (IsHovered)
        {
            if (@event is InputEventMouseButton inputEventMouseButton && inputEventMouseButton.Pressed &&
                inputEventMouseButton.ButtonIndex == MouseButton.Left)
            {
                // Position and node data are captured before the move, so a refused drag can
                // restore the place and the origin data stays the in-bag placement, not the cursor
                // spot.
                var position = _sticker.GlobalPosition;
                var nodeData = _sticker.CreateNodeData<Sticker>();
                // Centres the sticker on the cursor: a 100x100 sticker clicked at (500,300) gets
                // its top-left at (450,250).
                _sticker.GlobalPosition = inputEventMouseButton.GlobalPosition - _sticker.Size / 2;
                _sticker.PivotOffset = Vector2.Zero;
                if (!_sticker.StartDrag(inputEventMouseButton.Position))
                {
                    _sticker.GlobalPosition = position;
                }
                _sticker.OverrideOriginData(nodeData);
                GetViewport().SetInputAsHandled();
            }
        }
    }

    public override void _Process(double delta)
    {
        // IsBagOrStickerHovered still holds last frame's state here, so StartHover fires only on
        // the frame hovering begins.
        if ((IsHovered || _sticker.IsHovered) && !IsBagOrStickerHovered)
        {
            StartHover?.Invoke();
        }

        IsBagOrStickerHovered = IsHovered || _sticker.IsHovered;

        var newScale = (IsHovered || _sticker.IsHovered) ? new(1.05f, 1.05f) : Vector2.One;
        // The weight 1 - e^(-20·delta) keeps the easing frame-rate independent; at 60 fps, delta ≈
        // 0.0167 gives a weight of about 0.28 per frame.
        Scale = Scale.Lerp(newScale, (float)(1.0f - Mathf.Exp(-20.0f * delta)));
    }

    private void OnMouseEntered()
    {
        IsHovered = true;
    }

    private void OnMouseExited()
    {
        IsHovered = false;
    }

    public void Initialize(string stickerId, Sticker.Effect stickerEffect, bool editMode, bool duplicateMode)
    {
        // Walks the children backwards so the remaining indices stay valid while they are removed.
        for (int i = Container.GetChildCount() - 1; i >= 0; i--)
        {
            var child = Container.GetChild(i);
            Container.RemoveChild(child);
        }

        var stickerScene = GD.Load<PackedScene>("res://Core/Sticker/Sticker.tscn");
        var sticker = _sticker = stickerScene.Instantiate<Sticker>();
        sticker.Initialize(stickerId, stickerEffect);
        sticker.IsOwnedByPlayer = false;
        sticker.SetEditMode(editMode, false);
        sticker.SetDuplicateMode(duplicateMode);

        // The wrapper's minimum size is the texture resolution, so the container lays the sticker
        // out at full size.
        var control = new Control();
        Container.AddChild(control);
        control.AddChild(sticker);

        var resolution = sticker.Texture.Texture.GetSize();
        control.CustomMinimumSize = resolution;
        sticker.Position = Vector2.Zero;

        Price.Initialize(sticker.Resource);

        sticker.EventStartDrag += OnStickerStartDrag;
        sticker.EventStopDrag += OnStickerStopDrag;
        sticker.Purchased += OnStickerPurchased;
    }

    private void OnStickerPurchased()
    {
        // Guards against a repeated Purchased signal, so the bag is unhooked and freed only once.
        if (_isPurchased)
        {
            return;
        }

        _isPurchased = true;

        _sticker.EventStartDrag -= OnStickerStartDrag;
        _sticker.EventStopDrag -= OnStickerStopDrag;
        _sticker.Purchased -= OnStickerPurchased;
        StickerPurchased?.Invoke();

        GetParent()?.RemoveChild(this);
        QueueFree();
    }

    private void OnStickerStopDrag()
    {
        // After purchase, StopDrag is not passed on.
        if (!_isPurchased)
        {
            StopDrag?.Invoke();
        }
        Visible = true;
    }

    private void OnStickerStartDrag()
    {
        Visible = false;
        StartDrag?.Invoke();
    }
}
