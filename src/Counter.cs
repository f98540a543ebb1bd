/*
 * Shows one counter as an icon with a quantity label, a JSON tooltip and hover motion, with a
 * CounterResource supplying its texts and reacting to changes. Initialize must bind the resource
 * before AddQuantity or Id is used, because both read from it. AddQuantity is a coroutine: it
 * stores the new quantity (never below zero), rebuilds the tooltip, plays an animation and sound,
 * then yields each subscribed handler in turn with the real change. Destroy detaches the node,
 * runs the Destroyed handlers and only then frees it. Mouse signals set IsHovered, which _Process
 * eases toward every frame and _Input checks before firing OnClick.
 */
using Godot;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

public partial class Counter : Control
{
    public enum Area
    {
        Global = 0,
        Player = 1,
        Opponent = 2,
    }

    /// <summary>
    /// Each area takes its own bit so several can be combined, and each flag's bit index equals the
    /// matching Area value; All is 1 | 2 | 4 = 7.
    /// </summary>
    [Flags]
    public enum AreaFlags : byte
    {
        None = 0,
        Global = 1 << 0,
        Player = 1 << 1,
        Opponent = 1 << 2,
        All = Global | Player | Opponent,
    }

    public enum FlowerRemoveType
    {
        Bloom,
        Removed,
        Prickly
    }

    /// <summary>
    /// Added to the rest position while hovered, while _hoverScale multiplies the rest scale and
    /// _hoverRotationOffset, in degrees, is converted to radians in _Process.
    /// </summary>
    [Export] Vector2 _hoverOffset = new Vector2(1.1f, 1.1f);
    [Export] Vector2 _hoverScale = new Vector2(1.1f, 1.1f);
    [Export] float _hoverRotationOffset = 10f;

    //Nodes
    [Export] TextureRect _texture;
    [Export] TextureRect _shadowTexture;
    [Export] AnimationPlayer _animationPlayer;
    [Export] OutLineLabel _quantityLabel;
    [Export] Control _animationRoot;

    //State
    public Action<Counter> OnClick;

    /// <summary>
    /// Reads through CounterResource, so it only works after Initialize has bound a resource.
    /// </summary>
    public string Id
    {
        get => CounterResource.Id;
    }
    
    /// <summary>
    /// Changed only by AddQuantity, which clamps it at zero.
    /// </summary>
    public int Quantity { get; private set; }
    public CounterResource CounterResource { get; private set; }

    // Hovering
    public bool IsHovered { get; private set; }

    /// <summary>
    /// Rest transform that _Process eases _animationRoot back to when not hovered; _Ready sets it
    /// to zero offset, unit scale and no rotation.
    /// </summary>
    private Vector2 _startScale;
    private Vector2 _startPosition;
    private float _startRotation;

    private static readonly StringName _effectbariconDecreaseAnimation = "EffectBarIcon_Decrease_Animation";
    private static readonly StringName _effectbariconDisappearAnimation = "EffectBarIcon_Disappear_Animation";
    private static readonly StringName _effectbariconIncreaseAnimation = "EffectBarIcon_Increase_Animation";
    private static readonly StringName _effectbariconAppearAnimation = "EffectBarIcon_Appear_Animation";

    /// <summary>
    /// Handlers are coroutines taking the change amount and the triggerEffects flag. Invoking a
    /// multicast Func directly would return only the last handler's result, so the invocation list
    /// is walked and each enumerator is yielded in subscription order.
    /// </summary>
    public event Func<int, bool, IEnumerator> QuantityIncremented;
    public event Func<int, bool, IEnumerator> QuantityDecremented;
    public event Func<IEnumerator> Destroyed;

    public override void _Ready()
    {
        // Connected by method name, so these strings must keep matching OnMouseEntered and
        // OnMouseExited.
        _texture.Connect("mouse_entered", new Callable(this, "OnMouseEntered"));
        _texture.Connect("mouse_exited", new Callable(this, "OnMouseExited"));

        _startPosition = Vector2.Zero;
        _startScale = Vector2.One;
        _startRotation = 0;
    }

    public IEnumerator Destroy()
    {
        // Detaching first takes the node out of the tree before the Destroyed handlers run.
        GetParent()?.RemoveChild(this);

        if (Destroyed != null)
            foreach (Func<IEnumerator> item in Destroyed.GetInvocationList().Cast<Func<IEnumerator>>())
                yield return item();

        // Reached only once the caller has driven every Destroyed handler to completion.
        QueueFree();
    }

    public void Initialize(CounterResource resource)
    {
        CounterResource = resource;
        _texture.Texture = GameDb.CounterRepository.GetTexture(resource.Id);
        _shadowTexture.Texture = GameDb.CounterRepository.GetShadowTexture(resource.Id);
    }

    public IEnumerator AddQuantity(int addQuantity, bool triggerEffects = true)
    {
        // A zero change is a no-op, except when the quantity is also zero, which is treated as an
        // error and throws.
        if (addQuantity == 0)
        {
            if (Quantity == 0)
                throw new ArgumentException("AddQuantity 0 to 0");

            yield break;
        }

        int oldQuantity = Quantity;
        // Clamped at zero, so with Quantity 2 and addQuantity -5 the new value is 0 and decrement
        // handlers later receive 2, not 5.
        int newQuantity = Mathf.Max(0, Quantity + addQuantity);
        Quantity = newQuantity;
        _quantityLabel.Text = newQuantity.ToString();


        // Tooltip data is rebuilt for the new quantity from the resource's text hooks and stored
        // as JSON in TooltipText.
        StickerTooltip.DataObject item = new()
        {
            Label = CounterResource.GetDescription(Quantity),
            TypeLabel = CounterResource.GetTypeLabel(Quantity),
            StickerIcon = CounterResource.GetStickerIconLabel(Quantity),
            IsHolo = false,
            IsGold = false,
            SubLabel = CounterResource.GetSubLabel(Quantity),
            SubLabelType = CounterResource.GetSubLabelType(Quantity),
            StickerLabel = CounterResource.GetStickerLabel(Quantity),
            StickerTypeLabel = CounterResource.GetStickerTypeLabel(Quantity),
            IsStickerHolo = CounterResource.GetStickerHoloCount(Quantity, 0, 0) > 0,
            IsStickerGold = CounterResource.GetStickerGoldCount(Quantity, 0, 0) > 0,
            StickerSubLabel = CounterResource.GetStickerSubLabel(Quantity),
            StickerSubLabelType = CounterResource.GetStickerSubLabelType(Quantity),
            Keywords = CounterResource.GetKeywords(Quantity),
            IsFree = false,
        };

        _texture.TooltipText = JsonSerializer.Serialize(item);

        if (addQuantity > 0)
        {
            // Going from zero plays the appear animation without waiting for it, while the other
            // branches wait until their animation finishes.
            if (oldQuantity == 0)
            {
                _animationPlayer.SpeedScale = GameSettings.Instance.GameSpeed;
                _animationPlayer.Play(_effectbariconAppearAnimation);
                MusicManager.PlaySound("Counter_Appear");
            }
            else
            {
                yield return PlayAnimation(_effectbariconIncreaseAnimation);
                MusicManager.PlaySound("Counter_Increase");
            }

            // Handlers receive the applied change, newQuantity minus oldQuantity, and run one
            // after another.
            if (QuantityIncremented != null)
                foreach (Func<int, bool, IEnumerator> handler in QuantityIncremented.GetInvocationList().Cast<Func<int, bool, IEnumerator>>())
                    yield return handler(newQuantity - oldQuantity, triggerEffects);
        }
        else if (addQuantity < 0)
        {
            // Reaching zero plays the disappear animation instead of the decrease one.
            if (newQuantity == 0)
            {
                yield return PlayAnimation(_effectbariconDisappearAnimation);
            }
            else
            {
                yield return PlayAnimation(_effectbariconDecreaseAnimation);
            }

            if (QuantityDecremented != null)
                foreach (Func<int, bool, IEnumerator> handler in QuantityDecremented.GetInvocationList().Cast<Func<int, bool, IEnumerator>>())
                    yield return handler(oldQuantity - newQuantity, triggerEffects);
        }
    }

    public override void _Input(InputEvent @event)
    {
        if (IsHovered)
        {
            // Fires on release of the left button, not on press, and only while the pointer is
            // over the texture.
            if (@event is InputEventMouseButton e && !e.Pressed)
                if (e.ButtonIndex == MouseButton.Left)
                    OnClick?.Invoke(this);
        }
    }

    public override void _Process(double delta)
    {
        if (Engine.IsEditorHint()) return;
        Vector2 newPosition = IsHovered ? _startPosition + _hoverOffset : _startPosition;
        Vector2 newScale = IsHovered ? _startScale * _hoverScale : _startScale;
        float newRotation = IsHovered ? _startRotation + Mathf.DegToRad(_hoverRotationOffset) : _startRotation;
        // Frame-rate independent smoothing factor. At 60 fps, delta is about 0.0167, so k = 1 −
        // e^(−0.333) ≈ 0.28 of the remaining distance per frame.
        float k = Mathf.Clamp(1.0f - Mathf.Exp(-20f * (float)delta), 0.0f, 1.0f);
        _animationRoot.Position = _animationRoot.Position.Lerp(newPosition, k);
        _animationRoot.Scale = _animationRoot.Scale.Lerp(newScale, k);
        // LerpAngle turns the short way round, so angles near ±π don't spin the long way.
        _animationRoot.Rotation = Mathf.LerpAngle(_animationRoot.Rotation, newRotation, k);
    }

    void OnMouseEntered()
    {
        IsHovered = true;
    }

    void OnMouseExited()
    {
        IsHovered = false;
    }

    /// <summary>
    /// Makes c fill its parent at the given size and centers the pivot, so scale and rotation act
    /// around the middle.
    /// </summary>
    void SetDimensions(Control c, Vector2 dimensions)
    {
        c.SetAnchorsPreset(LayoutPreset.FullRect);
        c.Size = dimensions;
        c.PivotOffset = dimensions / 2;
    }

    /// <summary>
    /// Applies the current game speed, then yields null each frame until the player stops, so
    /// callers wait for the whole animation.
    /// </summary>
    IEnumerator PlayAnimation(StringName name)
    {
        _animationPlayer.SpeedScale = GameSettings.Instance.GameSpeed;
        _animationPlayer.Play(name);

        while (_animationPlayer.IsPlaying())
            yield return null;
    }
}
