/*
 * Implements a draggable sticker control. Initialize loads its textures, effect material and
 * tooltip JSON, then traces the texture's alpha into collision polygons; those polygons later
 * drive hit testing and drop placement. In edit mode, _Input turns a left press on a hovered
 * sticker into StartDrag, mouse motion into Drag, the wheel into Rotate and the release into Drop.
 * StartDrag records the origin state, checks coins for unowned stickers and moves the sticker, or
 * a duplicate, under a temporary root-level control. Drop picks the target sticker area, then
 * sells, buys and places, or restores the origin. Static state tracks the clicked sticker, whether
 * any drag is active, and the effect materials shared by all stickers.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
#nullable enable

[Tool]
public partial class Sticker : Control, ISave, IHoverable
{
    /// <summary>
    /// Compared against a drop target's node name in Drop to recognise the sell area.
    /// </summary>
    private static readonly StringName _sellArea = "SellArea";

    /// <summary>
    /// When a hovered sticker's parent has this name, OnMouseEntered marks the tooltip invisible.
    /// </summary>
    private static readonly StringName _stickers = "Stickers";
    private static readonly StringName _sbScrollContainer = "StickerBookScrollContainer";

    /// <summary>
    /// Animation names played by Play_Activated_Animation (normal or lucky) and
    /// Play_Hatch_Animation.
    /// </summary>
    private static readonly StringName _activateAnimationName = "Sticker_Activated_Animation";
    private static readonly StringName _luckyActivateAnimationName = "Sticker_Activated_Lucky_Animation";
    private static readonly StringName _hatchAnimationName = "Sticker_Hatch_Animation";

    /// <summary>
    /// Track path fragments searched by GetSparkleDesiredPosition. ":x" and ":y" are appended to
    /// the first to find the position sub-tracks, while the second is matched as written to find
    /// the rotation track.
    /// </summary>
    [Export] public string SparkleAnimationTrackKey = "TextureRect:position";
    [Export] public string SparkleAnimationTrackKey2 = "TextureRect:rotation";
    /// <summary>
    /// Key index whose time is sampled on each matched track.
    /// </summary>
    [Export] public int SparkleKeyFrame = 0;
    public TextureRect? Texture;

    public bool EditMode { get; private set; }
    /// <summary>
    /// Set by StartDrag and cleared on a refused drag or in Drop, so it is true while any sticker
    /// is being dragged.
    /// </summary>
    public static bool AStickerIsBeingDragged { get; private set; }

    /// <summary>
    /// Unowned stickers need Resource.Cost coins to be dragged out. Drop sets this once they are
    /// paid for, and the sell branch requires it.
    /// </summary>
    public bool IsOwnedByPlayer;
    
    [Export] private TextureRect? _texture;
    [Export] private TextureRect? _shadow;
    [Export] private TextureRect? _outline;
    [Export] private Control[]? _setSizeToTextureSize;
    [Export] private Control? SparkleRoot;
    [Export] private StickerShadow? _stickerShadow;
    /// <summary>
    /// Parent for the CollisionPolygon2D children built from the texture alpha; IsMouseOver matches
    /// physics query hits against this body.
    /// </summary>
    [Export] private StaticBody2D? _collisionBody;
    private bool _isDragging;
    /// <summary>
    /// The node actually moved during a drag: this sticker, or in duplicate mode a copy added to
    /// the scene root.
    /// </summary>
    private Sticker? _draggedInstance;

    private Control? _dropTarget;
    private Node? _origin;
    /// <summary>
    /// Offset from the mouse to the sticker's global position at drag start; it is used only when
    /// the dragged node has no parent.
    /// </summary>
    private Vector2 _dragOffset = Vector2.Zero;
    private Vector2 _originPosition;

    private Vector2 _originalSize;
    private float _originRotation;
    /// <summary>
    /// Snapshot from CreateNodeData taken at drag start, or replaced via OverrideOriginData. Drop
    /// uses its Parent to find the fallback area, and restores the snapshot with SetNodeData when
    /// the drop is rejected.
    /// </summary>
    private NodeData? _originData;
    /// <summary>
    /// Global scale of the original parent, copied onto the temporary drag parent so the sticker
    /// keeps its on-screen size while reparented under the root.
    /// </summary>
    private Vector2 _originScale;
    /// <summary>
    /// Mouse position in the dragged sticker's local space at grab time; Rotate pivots around it.
    /// </summary>
    private Vector2 _grabLocation;

    private object? _originStickerArea;
    private bool _duplicateMode;
    /// <summary>
    /// True when GetControlUnderSticker's winner is a SellArea; Drop then refuses to place the
    /// sticker there.
    /// </summary>
    private bool _dropTargetIsShop;

    /// <summary>
    /// Temporary full-rect Control under the root that holds the sticker during a drag; both exits
    /// of Drop remove and free it.
    /// </summary>
    private Control? _dragControlParent;

    /// <summary>
    /// Materials shared by every sticker and loaded lazily by CreateShaderMaterial.
    /// </summary>
    private static ShaderMaterial? _holoMaterial;
    private static ShaderMaterial? _disposableMaterial;
    private static ShaderMaterial? _goldMaterial;
    private static ShaderMaterial? _wornMaterial;
    private static ShaderMaterial? _wornShadowMaterial;
    private static CanvasItemMaterial? _shadowMaterial;
    /// <summary>
    /// Set when a left press arrives while this sticker is hovered. The same sticker clears it at
    /// the start of its next input event, so it marks only the click being dispatched.
    /// </summary>
    public static Sticker? StickerThatIsClickedAndHovered { get; private set; }

    /// <summary>
    /// Colliders created from the texture alpha. Their vertices drive drop-area vertex counts and
    /// the push back inside area bounds.
    /// </summary>
    private Godot.Collections.Array<CollisionPolygon2D>? _collisionObjects;
    private Control? _childSticker;
    /// <summary>
    /// Native texture size. _Process resizes the texture, outline and shadow to it whenever they
    /// differ and no animation is playing.
    /// </summary>
    private Vector2 _desiredSize;
    private bool _initialized;
    public static event Action<Sticker>? StickerSold;
    public event Action? Purchased;
    public event Action? Sold;
    public event Action? EventStartDrag;
    public event Action? EventStopDrag;
    public event Action? EventHoverStart;
    public event Action? EventHoverStop;
    
    public AnimationPlayer? AnimationPlayer { get; private set; }

    public StickerEffectResource Resource { get; private set; }
    public Effect StickerEffect => Resource.StickerEffect;
    public bool IsHolographic => StickerEffect == Effect.Holographic;
    /// <summary>
    /// Holographic stickers count twice unless the resource ignores sticker effects; for example
    /// holo gives 2 and gold gives 1.
    /// </summary>
    public int GetQuantity => IsHolographic && !Resource.IgnoreStickerEffects ? 2 : 1;
    public string StickerId { get; private set; }
    public bool IsHovered { get; private set; }
    public Vector2 DesiredSize => _desiredSize;

    /// <summary>
    /// In the editor nothing is set up. At runtime the AnimationPlayer is required, and hover on
    /// the inner TextureRect drives IsHovered and the hover events.
    /// </summary>
    public override void _Ready()
    {
        if (Engine.IsEditorHint())
        {
            return;
        }

        _initialized = true;
        AnimationPlayer = GetNode<AnimationPlayer>(new NodePath("AnimationPlayer")) ??
                          throw new Exception("Failed to get AnimationPlayer in 'Sticker'");

        Texture = GetNode<TextureRect>("Sticker/TextureRect");
        Texture.Connect("mouse_entered", new Callable(this, nameof(OnMouseEntered)));
        Texture.Connect("mouse_exited", new Callable(this, nameof(OnMouseExited)));
    }

    /// <summary>
    /// Forwards drag start and drop to the exported StickerShadow, which must be assigned.
    /// </summary>
    public void ShadowDrag()
    {
        _stickerShadow!.OnStickerShadowDrag();
    }

    public void ShadowDrop()
    {
        _stickerShadow!.OnStickerShadowDrop();
    }

    /// <summary>
    /// Godot sends NotificationWMMouseExit when the pointer leaves the window, so hover and drag
    /// are ended here by hand.
    /// </summary>
    public override void _Notification(int what)
    {
        if (what == NotificationWMMouseExit)
        {
            OnMouseExitedViewport();
        }
    }

    private void OnMouseExitedViewport()
    {
        if (!IsInstanceValid(this))
        {
            return;
        }

        // In exclusive fullscreen the exit notification is ignored, which keeps hover and any drag
        // alive.
        if (DisplayServer.WindowGetMode() == DisplayServer.WindowMode.ExclusiveFullscreen)
        {
            return;
        }

        if (IsHovered)
        {
            OnMouseExited();
        }

        // Dropping here keeps a drag from staying stuck after the cursor leaves the window; Drop
        // places or restores the sticker as usual.
        if (_isDragging)
        {
            Drop();
        }
    }

    public void OnMouseEntered()
    {
        // Texture is cast to StickerTooltip, so the scene's TextureRect must be that type.
        // Stickers whose parent is named Stickers hide their tooltip while hovered.
        IsHovered = true;
        ((StickerTooltip)Texture!).Invisible = GetParent().Name == _stickers;
        EventHoverStart?.Invoke();
    }

    public void OnMouseExited()
    {
        IsHovered = false;
        ((StickerTooltip)Texture!).Invisible = false;
        EventHoverStop?.Invoke();
    }

    /// <summary>
    /// Playback speed follows the game speed setting. Sparkle placement is deferred so it runs
    /// after the current call returns.
    /// </summary>
    public void Play_Activated_Animation(bool lucky)
    {
        AnimationPlayer!.SpeedScale = GameSettings.Instance.GameSpeed;
        AnimationPlayer!.Play(lucky ? _luckyActivateAnimationName : _activateAnimationName);
        CallDeferred(nameof(SetSparkleData));
    }

    public void Play_Hatch_Animation()
    {
        AnimationPlayer!.SpeedScale = GameSettings.Instance.GameSpeed;
        AnimationPlayer!.Play(_hatchAnimationName);
        CallDeferred(nameof(SetSparkleData));
    }

    public override void _Process(double delta)
    {
        if (Engine.IsEditorHint())
        {
            return;
        }

        // Skipping the resize while an animation plays leaves animated sizes alone; the first idle
        // frame with a mismatch snaps them back to the texture size.
        if (_texture!.Size != _desiredSize && !AnimationPlayer!.IsPlaying())
        {
            UpdateDimensions();
        }
    }

    /// <summary>
    /// Must run before the sticker is used: it sets the resource, textures and materials, builds
    /// the tooltip payload and the collision polygons. A missing texture falls back to a
    /// placeholder.
    /// </summary>
    public void Initialize(string stickerId, Effect stickerEffect)
    {
        StickerId = stickerId;
        Resource = GameDb.StickerRepository.CreateResource(stickerId, stickerEffect);
        _texture!.Texture = GameDb.StickerRepository.GetTexture(stickerId) ?? GD.Load<Texture2D>("res://Art/Textures/Stickers/Sticker_Placeholder_Texture.png");
        _outline!.Texture = GameDb.StickerRepository.GetOutlineTexture(stickerId);
        _shadow!.Texture = GameDb.StickerRepository.GetShadowTexture(stickerId);

        // CreateShaderMaterial also fills the static shadow materials, so it has to run before the
        // shadow material is chosen on the next statement.
        _texture!.Material = CreateShaderMaterial(stickerEffect);
        // Worn stickers use the worn shadow material; every other effect uses the default shadow
        // material.
        _shadow.Material = stickerEffect switch
        {
            Effect.Worn => _wornShadowMaterial,
            _ => _shadowMaterial
        };
        Texture = GetNode<TextureRect>("Sticker/TextureRect");
        _childSticker = GetNode<Control>("Sticker");
        PivotOffset = Vector2.Zero;

        // Holographic stickers describe their effect at quantity 2.
        int quantity = stickerEffect == Effect.Holographic ? 2 : 1;
        string description = Resource.GetDescription(quantity);
        string subDescription = Resource.GetCardSubDescription(quantity);
        List<string> keywords = new List<string>(Resource.GetKeywords(quantity));
        // Gold, holo and worn each add one keyword for the tooltip; other effects add none.
        switch (this.StickerEffect)
        {
            case Effect.Gold:
                keywords.Add("GOLD_STICKER");
                break;
            case Effect.Holographic:
                keywords.Add("HOLO_STICKER");
                break;
            case Effect.Worn:
                keywords.Add("WORN_STICKER");
                break;
        }
        // Holo and gold are passed as counts of 1 or 0. A sticker is free when its candy cost is
        // zero or negative.
        StickerTooltip.DataObject dataObject = new StickerTooltip.DataObject()
        {
            Label = description,
            TypeLabel = Resource.GetTypeLabel(quantity),
            StickerIcon = Resource.GetStickerIconLabel(quantity),
            IsHolo = stickerEffect == Effect.Holographic,
            IsGold = stickerEffect == Effect.Gold,
            SubLabel = subDescription,
            SubLabelType = Resource.GetSubLabelType(quantity),
            StickerLabel = Resource.GetStickerLabel(quantity),
            StickerTypeLabel = Resource.GetStickerTypeLabel(quantity),
            IsStickerHolo = Resource.GetStickerHoloCount(quantity, stickerEffect == Effect.Holographic ? 1 : 0 , stickerEffect == Effect.Gold ? 1 : 0) > 0,
            IsStickerGold = Resource.GetStickerGoldCount(quantity, stickerEffect == Effect.Holographic ? 1 : 0, stickerEffect == Effect.Gold ? 1 : 0) > 0,
            StickerSubLabel = Resource.GetStickerSubLabel(quantity),
            StickerSubLabelType = Resource.GetStickerSubLabelType(quantity),
            Keywords = keywords.ToArray(),
            IsFree = Resource.CandyCost <= 0,
        };
        
        // The tooltip data travels as JSON in TooltipText, so every field of DataObject must be
        // serializable by System.Text.Json.
        Texture.TooltipText = JsonSerializer.Serialize(dataObject);

        // The pivot sits at the centre so animations scale and rotate the inner sticker around its
        // middle; e.g. a 200×160 texture gives pivot (100, 80).
        _desiredSize = _texture.Texture.GetSize();
        _childSticker.PivotOffset = _desiredSize * 0.5f;
        CreateCollisionPolygon();
    }

    /// <summary>
    /// Pixels above 0.1 alpha count as opaque, the used rect limits the scan, and an epsilon of 2
    /// simplifies the outline. Each polygon becomes a collider under _collisionBody and is kept in
    /// _collisionObjects.
    /// </summary>
    private void CreateCollisionPolygon()
    {
        _collisionObjects = new Godot.Collections.Array<CollisionPolygon2D>();

        var img = _texture!.Texture.GetImage();
        var bit = new Bitmap();
        bit.CreateFromImageAlpha(img, 0.1f);

        var col = bit.OpaqueToPolygons(img.GetUsedRect(), 2);
        foreach (var polygon in col)
        {
            var collider = new CollisionPolygon2D();
            collider.Polygon = polygon;
            _collisionBody!.AddChild(collider);
            _collisionObjects.Add(collider);
        }
    }

    /// <summary>
    /// Returns the cached material for the effect, loading it on first use and throwing if the file
    /// can't be loaded. None, Negative and Aberrant get null, which leaves the texture without a
    /// material. The default shadow material is ensured on every call, and Worn also loads the worn
    /// shadow material that Initialize assigns next.
    /// </summary>
    public static ShaderMaterial? CreateShaderMaterial(Effect stickerEffect)
    {
        _shadowMaterial ??= GD.Load<CanvasItemMaterial>("res://Art/Materials/Sticker_Shadow_Default_Material.tres") ?? throw new Exception("Failed to load `res://Art/Materials/Sticker_Shadow_Default_Material.tres`");
        switch (stickerEffect)
        {
            case Effect.Holographic:
                _holoMaterial ??= GD.Load<ShaderMaterial>("res://Art/Materials/Sticker_Holo_Material.tres") ?? throw new Exception("Failed to load `res://Art/Materials/Sticker_Holo_Material.tres`");
                return _holoMaterial;
            case Effect.Disposable:
                _disposableMaterial ??= GD.Load<ShaderMaterial>("res://Art/Materials/Sticker_Disposable_Material.tres") ?? throw new Exception("Failed to load `res://Art/Materials/Sticker_Disposable_Material.tres`");
                return _disposableMaterial;
            case Effect.Gold:
                _goldMaterial ??= GD.Load<ShaderMaterial>("res://Art/Materials/Sticker_Gold_Material.tres") ?? throw new Exception("Failed to load `res://Art/Materials/Sticker_Gold_Material.tres`");
                return _goldMaterial;
            case Effect.Worn:
                _wornMaterial ??= GD.Load<ShaderMaterial>("res://Art/Materials/Sticker_Worn_Material.tres") ?? throw new Exception("Failed to load `res://Art/Materials/Sticker_Worn_Material.tres`");
                _wornShadowMaterial ??= GD.Load<ShaderMaterial>("res://Art/Materials/Sticker_Shadow_Worn_Material.tres") ?? throw new Exception("Failed to load `res://Art/Materials/Sticker_Shadow_Worn_Material.tres`");
                return _wornMaterial;
            default:
                return null;
        }
    }

    /// <summary>
    /// Resizes texture, outline and shadow to the texture's native size and recentres the inner
    /// pivot.
    /// </summary>
    public void UpdateDimensions()
    {
        _desiredSize = _texture!.Texture.GetSize();
        SetDimensions(_texture, _desiredSize);
        SetDimensions(_outline!, _desiredSize);
        SetDimensions(_shadow!, _desiredSize);

        _childSticker!.PivotOffset = _desiredSize * 0.5f;
    }
    
    /// <summary>
    /// Places the sparkle root at the animated texture position plus its half-size rotated by the
    /// animated rotation, which is the texture's centre in that pose. The root is scaled with the
    /// sticker's shorter side.
    /// </summary>
    private void SetSparkleData()
    {
        var (pos, rot) = GetSparkleDesiredPosition();
        float from = 115;
        float to = 230;
        float toScale = 2;
        float alter = to - from;
        // Linear ramp between 115 and 230 pixels on the shorter side. For example, a shorter side
        // of 172.5 gives (172.5−115)/115 = 0.5 and scale 1.5; 115 or less gives 1, and 230 or more
        // gives 2.
        float alt = Mathf.Clamp(Mathf.Min(_desiredSize.X, _desiredSize.Y) - from, 0f, alter) / alter;
        SparkleRoot!.Size = Vector2.Zero;
        SparkleRoot.PivotOffset = Vector2.Zero;
        SparkleRoot.Scale = Vector2.One * (1f + (toScale - 1f) * alt);
        SparkleRoot.Position = pos + (_desiredSize / 2).Rotated(rot);
    }

    /// <summary>
    /// Samples the Sticker_Activated_Animation tracks, even after the hatch animation, at the time
    /// of key SparkleKeyFrame. Position x and y are read as Bezier tracks; rotation is read as
    /// Bezier or as the raw key value. Returns as soon as all three are found and throws when any
    /// is missing.
    /// </summary>
    private (Vector2 position, float rotation) GetSparkleDesiredPosition()
    {
        var animation = AnimationPlayer!.GetAnimation("Sticker_Activated_Animation");
        float posX = 0;
        float posY = 0;
        float rotation = 0;
        var framesTransitionTime = 0d;
        
        bool foundX = false;
        bool foundY = false;
        bool foundRot = false;

        for (var i = 0; i < animation.GetTrackCount(); i++)
        {
            var name = animation.TrackGetPath(i).ToString();
            var type = animation.TrackGetType(i);
            // A track path containing the key plus ":x", for example one ending in
            // "TextureRect:position:x", supplies the x coordinate.
            if (name.Contains(SparkleAnimationTrackKey + ":x"))
            {
                framesTransitionTime = animation.TrackGetKeyTime(i, SparkleKeyFrame);
                posX = (float)animation.BezierTrackInterpolate(i, framesTransitionTime);
                foundX = true;
            }

            if (name.Contains(SparkleAnimationTrackKey + ":y"))
            {
                framesTransitionTime = animation.TrackGetKeyTime(i, SparkleKeyFrame);
                posY = (float)animation.BezierTrackInterpolate(i, framesTransitionTime);
                foundY = true;
            }

            if (name.Contains(SparkleAnimationTrackKey2 ?? ""))
            {
                framesTransitionTime = animation.TrackGetKeyTime(i, SparkleKeyFrame);
                rotation = type == Animation.TrackType.Bezier
                    ? (float)animation.BezierTrackInterpolate(i, framesTransitionTime)
                    : (float)animation.TrackGetKeyValue(i, SparkleKeyFrame);
                foundRot = true;
            }

            if (foundX && foundY && foundRot)
            {
                return (new Vector2(posX, posY), rotation);
            }
        }

        throw new Exception("Failed to find key frames");
    }

    /// <summary>
    /// Applying the full-rect preset and then zeroing all four anchors pins the control to its
    /// parent's top-left, so Size becomes an absolute size; the pivot goes to the centre.
    /// </summary>
    private void SetDimensions(Control c, Vector2 dimensions)
    {
        c.SetAnchorsPreset(LayoutPreset.FullRect);
        c.AnchorBottom = 0;
        c.AnchorLeft = 0;
        c.AnchorRight = 0;
        c.AnchorTop = 0;
        c.Size = dimensions;
        c.PivotOffset = dimensions / 2f;
    }

    /// <summary>
    /// Texture is looked up again here rather than taken from _Ready. The mouse filter decides
    /// whether the texture gets hover events at all, and the input handling depends on them.
    /// </summary>
    public void SetEditMode(bool enabled, bool allowHover = false)
    {
        EditMode = enabled;
        Texture = GetNode<TextureRect>("Sticker/TextureRect");
        Texture.MouseFilter = (EditMode || allowHover) ? MouseFilterEnum.Pass : MouseFilterEnum.Ignore;
    }

    public void SetDuplicateMode(bool enabled)
    {
        _duplicateMode = enabled;
    }

    /// <summary>
    /// Handles drag input for edit-mode stickers. Order matters: a press starts a drag and consumes
    /// the event, motion moves the dragged node, the wheel rotates it and a left release drops it.
    /// </summary>
    public override void _Input(InputEvent @event)
    {
        if (Engine.IsEditorHint())
        {
            return;
        }
        if (StickerThatIsClickedAndHovered == this)
        {
            StickerThatIsClickedAndHovered = null;
        }

        if (!EditMode)
        {
            return;
        }

        // While the sticker is hidden, or a pause menu, day transition or top-bar block is active,
        // any drag ends with a normal Drop and hover is cleared before returning.
        if (!base.IsVisibleInTree() || PauseMenu.IsPauseMenuOpen || DayTransition.IsEnabled || TopBar.BlockStickerInput)
        {
            if (_isDragging)
            {
                Drop();
            }

            if (IsHovered)
            {
                IsHovered = false;
            }

            return;
        }

        if (IsHovered)
        {
            if (@event is InputEventMouseButton { Pressed: true, ButtonIndex: MouseButton.Left })
            {
                StickerThatIsClickedAndHovered = this;
            }
        }


        // A drag starts only if a clicked-and-hovered sticker is still among its parent's children
        // and the card cancel button isn't hovered. IsMouseOver then checks that the press lands
        // on this sticker's own collision shape.
        if (StickerThatIsClickedAndHovered != null && StickerThatIsClickedAndHovered.GetParent().GetChildren().Contains(StickerThatIsClickedAndHovered) && !CardCancelButton.IsHovered)
        {
            if (@event is InputEventMouseButton { Pressed: true, ButtonIndex: MouseButton.Left } && IsMouseOver())
            {
                StartDrag(((InputEventMouse)@event).Position);
                // Marks the press as handled so later nodes don't also react to it.
                GetViewport().SetInputAsHandled();
                return;
            }
        }

        if (_isDragging)
        {
            if (@event is InputEventMouseMotion motion)
            {
                Drag(motion.Relative);
                return;
            }
        }

        if (_isDragging && @event is InputEventMouseButton { Pressed: true, ButtonIndex: MouseButton.WheelUp or MouseButton.WheelDown } mouseEvent)
        {
            Rotate(mouseEvent.ButtonIndex == MouseButton.WheelDown);
            return;
        }

        if (_isDragging && @event is InputEventMouseButton { Pressed: false, ButtonIndex: MouseButton.Left })
        {
            Drop();
        }
    }

    /// <summary>
    /// Rotates by 0.2 radians per wheel step, positive for wheel down. It then shifts the position
    /// by how far the grab point moved, so the point under the cursor stays fixed.
    /// </summary>
    private void Rotate(bool wheelDown)
    {
        var point1 = _draggedInstance!.GetTransform() * _grabLocation;
        if (wheelDown)
        {
            _draggedInstance.Rotation += 0.2f;
        }
        else
        {
            _draggedInstance.Rotation -= 0.2f;
        }

        var point2 = _draggedInstance.GetTransform() * _grabLocation;
        _draggedInstance.Position += point1 - point2;
    }

    public void OverrideOriginData(NodeData nodeData)
    {
        _originData = nodeData;
    }

    /// <summary>
    /// Returns false and undoes its setup when an unowned sticker costs more coins than the player
    /// has; a duplicate made for the attempt is freed. Otherwise the sticker is moved under a new
    /// root-level control and the method returns true.
    /// </summary>
    public bool StartDrag(Vector2 mousePosition)
    {
        _isDragging = true;
        AStickerIsBeingDragged = true;

        if (_duplicateMode)
        {
            _draggedInstance = (Sticker)Duplicate();
            GetTree().Root.AddChild(_draggedInstance);
        }
        else
        {
            _draggedInstance = this;
        }

        ((StickerTooltip)_draggedInstance.Texture!).MouseFilter = MouseFilterEnum.Ignore;

        // Origin state is captured before any reparenting so Drop can restore it.
        _origin = _draggedInstance.GetParent();
        _originData = _draggedInstance.CreateNodeData();
        _originPosition = _draggedInstance.GlobalPosition;
        _originRotation = _draggedInstance.Rotation;
        _originalSize = _draggedInstance.Size;
        _originScale = _draggedInstance.GetParent() is Control originControl ? originControl.GetGlobalScale() : Vector2.One;
        _grabLocation = _draggedInstance.GetLocalMousePosition();

        if (_draggedInstance is {IsOwnedByPlayer: false} && RunInfo.Coins < _draggedInstance.Resource.Cost)
        {
            _isDragging = false;
            AStickerIsBeingDragged = false;

            ((StickerTooltip)_draggedInstance.Texture).MouseFilter = MouseFilterEnum.Pass;
            
            if (_duplicateMode)
            {
                _draggedInstance.QueueFree();
            }
            _draggedInstance = null;
            if (IsInstanceValid(MessageCard.Instance))
            {
                MessageCard.Instance.ShowMessage(Utu.Tr("MESSAGECARD_NOTENOUGHCOIN"));
            }
            GD.Print("Player does not have enough coins to buy this sticker");
            return false;
        }

        // Only owned stickers show the sell area.
        if (_draggedInstance is {IsOwnedByPlayer: true} && SellArea.Instance != null)
        {
            SellArea.Instance.ShowSellArea();
        }

        _draggedInstance.ShadowDrag();

        _dragOffset = this.GlobalPosition - mousePosition;


        var rootNode = GetTree().Root;
        _dragControlParent = new Control();
        rootNode.AddChild(_dragControlParent);
        _dragControlParent.Scale = _originScale;
        _dragControlParent.SetAnchorsPreset(LayoutPreset.FullRect);
        // Rotation is zeroed for the move and the original local rotation is put back afterwards,
        // so the reparent carries position only.
        _draggedInstance.Rotation = 0;
        // A parentless duplicate is added to the root instead and placed at the mouse plus the
        // grab offset.
        if (_draggedInstance.GetParent() != null)
        {
            _draggedInstance.Reparent(_dragControlParent);
        }
        else
        {
            rootNode.AddChild(_draggedInstance);
            _draggedInstance.GlobalPosition = GetGlobalMousePosition() + _dragOffset;
        }

        if (AStickerIsBeingDragged)
        {
            MusicManager.PlaySound("Sticker_Grab");
        }

        _draggedInstance.Rotation = _originRotation;
        EventStartDrag?.Invoke();
        return true;
    }

    /// <summary>
    /// Divides the screen-space motion by this sticker's global scale; e.g. with scale 2, a
    /// 10-pixel move shifts Position by 5. While a sell area exists, the target is refreshed on
    /// each motion so the sell area can show that it is hovered.
    /// </summary>
    private void Drag(Vector2 relative)
    {
        if (_draggedInstance != null)
        {
            _draggedInstance.Position += relative * 1f / this.GetGlobalScale();

            if (SellArea.Instance != null)
            {
                UpdateDropTarget();
                SellArea.Instance.IsHoveredWithSticker = _dropTarget == SellArea.Instance;
            }
        }
    }

    /// <summary>
    /// Resolves the drop in order. With no target, the sticker is pushed back inside the area that
    /// held its origin parent and returns there. A SellArea target sells an owned sticker for one
    /// coin and frees it. Any other accepted target places it, buying it first if unowned.
    /// Otherwise the duplicate is freed or the origin state is restored.
    /// </summary>
    private void Drop()
    {
        // Several paths call Drop (release, window exit, blocked input); this guard makes the
        // extra calls do nothing.
        if (!_isDragging)
        {
            return;
        }

        UpdateDropTarget();

        _isDragging = false;
        AStickerIsBeingDragged = false;
        var print_test = _dropTarget == null ? " null " : _dropTarget.Name.ToString();
        GD.Print("_droptarget " + print_test);
        _draggedInstance!.PivotOffset = Vector2.Zero;
        _draggedInstance.ShadowDrop();


        MusicManager.PlaySound("Sticker_Drop");

        var dropTarget = _dropTarget;

        if (SellArea.Instance != null)
        {
            SellArea.Instance.HideSellArea();
        }

        if (_dropTarget == null)
        {
            var area = StickerArea.Areas.FirstOrDefault(area => area.StickerParent == _originData!.Parent);
            if (area != null)
            {
                // Subtracting the overshoot vector moves enough vertices back inside the area's
                // shrunken bounds to meet its requirement.
                _draggedInstance.GlobalPosition -= _draggedInstance.GetTransitionVectorToInsideBoundsOfControl(area.VerticeArea, area.VerticeRequirementForStickers);
                dropTarget = area.StickerParent;
            }
        }

        if (dropTarget != null && dropTarget != this &&
            dropTarget.Name == _sellArea && (_draggedInstance == null || _draggedInstance.IsOwnedByPlayer))
        {
            RunInfo.Coins += 1;
            Sold?.Invoke();
            StickerSold?.Invoke(this);
            MusicManager.PlaySound("Coin_Gain");
            _draggedInstance.GetParent().RemoveChild(_draggedInstance);
            _draggedInstance.QueueFree();
            _dragControlParent!.GetParent().RemoveChild(_dragControlParent);
            _dragControlParent.QueueFree();
            EventStopDrag?.Invoke();
            return;
        }

        // A target inside a card accepts the sticker only while that card is in edit mode, and a
        // sell-area winner is never used for placement.
        if (dropTarget != null && dropTarget != this && (!TryGetCardParent(dropTarget, out var targetCard) || targetCard.EditMode) && !_dropTargetIsShop)
        {
            var drInstance = _draggedInstance;
            // Buying happens only at placement: coins are deducted and ownership is set when the
            // drop lands.
            if (drInstance != null && !drInstance.IsOwnedByPlayer)
            {
                RunInfo.Coins -= drInstance.Resource.Cost;
                MusicManager.PlaySound("Coin_Spend");
                drInstance.IsOwnedByPlayer = true;
                Purchased?.Invoke();
            }

            ReparentAndRetainGlobalTransform(_draggedInstance, dropTarget);
            ((StickerTooltip)_draggedInstance.Texture!).MouseFilter = MouseFilterEnum.Pass;
            
            // Walks three levels up from the sticker; when that node is a Card, it is told a
            // sticker was added.
            if (_draggedInstance.GetParent()?.GetParent()?.GetParent() is Card card)
            {
                card.OnStickerAdded(this);
            }
        }
        else
        {
            // Rejected drop: a duplicate is discarded, while the original goes back to its
            // recorded parent and transform via SetNodeData.
            _draggedInstance.GetParent().RemoveChild(_draggedInstance);

            if (_duplicateMode)
            {
                _draggedInstance.QueueFree();
            }
            else
            {
                _draggedInstance.SetNodeData(_originData, false);
                ((StickerTooltip)_draggedInstance.Texture!).MouseFilter = MouseFilterEnum.Pass;
            }
        }

        _draggedInstance = null;
        _dragControlParent!.GetParent().RemoveChild(_dragControlParent);
        _dragControlParent.QueueFree();
        EventStopDrag?.Invoke();
    }

    /// <summary>
    /// Keeps the on-screen position across the reparent, uses the canvas-space rotation as the new
    /// local rotation, and resets scale to 1, which drops the drag parent's scale.
    /// </summary>
    public void ReparentAndRetainGlobalTransform(Sticker child, Control parent)
    {
        var tr = child.GetGlobalTransformWithCanvas();
        var globalRot = tr.Rotation;
  
        var globalPos = child.GlobalPosition;
  
        child.Rotation = 0;
        if (child.GetParent() != null)
        {
            child.Reparent(parent);
        }
        else
        {
            parent.AddChild(child);
        }

        child.GlobalPosition = globalPos;
        child.Rotation = globalRot;
        child.Scale = Vector2.One;
    }

    /// <summary>
    /// Pushes the sticker back inside the bounds of the area whose sticker parent holds it now; if
    /// no area matches, nothing moves.
    /// </summary>
    public void MoveInStickerAreaBounds()
    {
        var area = StickerArea.Areas.FirstOrDefault(area => area.StickerParent == this.GetParent());
        if (area != null)
        {
            this.GlobalPosition -= this.GetTransitionVectorToInsideBoundsOfControl(area.VerticeArea, area.VerticeRequirementForStickers);
        }
    }

    /// <summary>
    /// Returns the overshoot of the vertex closest to the control's bounds, shrunk by 20 pixels per
    /// side; any vertex already inside yields a zero vector.
    /// </summary>
    private Vector2 GetTransitionVectorToInsideBoundsOfControl(Control control)
    {
        float distance = float.MaxValue;
        Vector2 transitionVector = Vector2.Zero;
        Rect2 globalRect = new Rect2(control.GlobalPosition, control.Size * control.GetGlobalScale());
        globalRect = globalRect.Grow(-20);

        foreach (var collider in _collisionObjects!)
        {
            foreach (var vertex in collider.Polygon)
            {
                var globalVertex = (collider.GetGlobalTransformWithCanvas() * vertex);

                Vector2 differenceVector = new Vector2();

                if (globalVertex.X > globalRect.End.X)
                {
                    differenceVector.X = globalVertex.X - globalRect.End.X;
                }
                else if (globalVertex.X < globalRect.Position.X)
                {
                    differenceVector.X = globalVertex.X - globalRect.Position.X;
                }

                if (globalVertex.Y > globalRect.End.Y)
                {
                    differenceVector.Y = globalVertex.Y - globalRect.End.Y;
                }
                else if (globalVertex.Y < globalRect.Position.Y)
                {
                    differenceVector.Y = globalVertex.Y - globalRect.Position.Y;
                }

                if (differenceVector.Length() < distance)
                {
                    distance = differenceVector.Length();
                    transitionVector = differenceVector;
                }
            }
        }

        return transitionVector;
    }

    /// <summary>
    /// Collects the distinct canvas-space vertices of all colliders and measures how far each
    /// overshoots the control's bounds, shrunk by 20 pixels per side. The overshoots are sorted by
    /// length and one is picked by requirement: the shortest for Single, entry count/2 for Quarter,
    /// and the longest for All.
    /// </summary>
    private Vector2 GetTransitionVectorToInsideBoundsOfControl(Control control, IStickerArea.VerticeRequirement verticeRequirement)
    {
        int iterator = 1;
        IEnumerable<Vector2> transitionVectorList =
            _collisionObjects!.SelectMany(c => c.GetGlobalTransformWithCanvas() * c.Polygon).Distinct();
        var verticeAmount = transitionVectorList.Count();
        if (verticeRequirement == IStickerArea.VerticeRequirement.Quarter)
        {
            iterator = verticeAmount / 2;
        }
        else if (verticeRequirement == IStickerArea.VerticeRequirement.All)
        {
            iterator = verticeAmount;
        }

        Rect2 globalRect = new Rect2(control.GlobalPosition, control.Size * control.GetGlobalScale());
        // Example: a control at (0,0) sized 200×100 with scale 1 becomes the rect
        // (20,20)–(180,80), and a vertex at (190,50) gives (10,0).
        globalRect = globalRect.Grow(-20);

        // Zero on an axis where the point is inside, otherwise the signed distance past the nearer
        // edge.
        Vector2 GetVector(Vector2 position)
        {
            Vector2 differenceVector = new Vector2();

            if (position.X > globalRect.End.X)
            {
                differenceVector.X = position.X - globalRect.End.X;
            }
            else if (position.X < globalRect.Position.X)
            {
                differenceVector.X = position.X - globalRect.Position.X;
            }

            if (position.Y > globalRect.End.Y)
            {
                differenceVector.Y = position.Y - globalRect.End.Y;
            }
            else if (position.Y < globalRect.Position.Y)
            {
                differenceVector.Y = position.Y - globalRect.Position.Y;
            }

            return differenceVector;
        }

        return transitionVectorList.Select(v => GetVector(v))
            .OrderBy(v => v.LengthSquared()).ToList()[iterator-1];
    }

    private void UpdateDropTarget()
    {
        Vector2 mousePos = this.GetViewport().GetMousePosition();
        _dropTarget = GetControlUnderSticker(mousePos, out _dropTargetIsShop);
    }

    /// <summary>
    /// Counts vertices inside the control's unshrunk global rect. Each vertex is placed at the
    /// collision body's global position plus the vertex rotated and scaled by its collider's global
    /// rotation and scale.
    /// </summary>
    private int VerticeAmountOverControl(Control control)
    {
        Rect2 globalRect = new Rect2(control.GlobalPosition, control.Size * control.GetGlobalScale());
        var vertices = 0;
        foreach (var collider in _collisionObjects!)
        {
            foreach (var vertex in collider.Polygon)
            {
                var offset = vertex.Rotated(collider.GlobalRotation);
                offset *= collider.GlobalScale;
                if (globalRect.HasPoint(_collisionBody!.GlobalPosition + offset))
                {
                    vertices++;
                }
            }
        }

        return vertices;
    }

    /// <summary>
    /// Plain rect test of the mouse against the control's global position and scaled size; the
    /// control's rotation is not taken into account.
    /// </summary>
    private bool IsMouseOverControl(Control control)
    {
        Vector2 mousePos = this.GetGlobalMousePosition();
        Rect2 globalRect = new Rect2(control.GlobalPosition, control.Size * control.GetGlobalScale());
        return globalRect.HasPoint(mousePos);
    }

    /// <summary>
    /// Walks up from the node's parent, not the node itself, and returns the first Card ancestor.
    /// </summary>
    private bool TryGetCardParent(Node node, out Card card)
    {
        for (var parent = node.GetParent(); parent != null; parent = parent.GetParent())
        {
            if (parent is Card c)
            {
                card = c;
                return true;
            }
        }

        card = null!;
        return false;
    }

    /// <summary>
    /// Chooses the StickerParent of the best visible sticker area. An area qualifies when enough
    /// sticker vertices lie over its VerticeArea: 1 for Single, a quarter of the total for Quarter
    /// (48 vertices → 12), and all of them for All. Until a qualifying area lies under the mouse,
    /// qualifying areas compete on ZIndex. The first one under the mouse replaces the choice, and
    /// after that only areas under the mouse compete, with ZIndex ties going to the larger
    /// hierarchy index.
    /// </summary>
    private Control? GetControlUnderSticker(Vector2 position, out bool isShop)
    {
        Control? highestControl = null;
        var highestIndex = -1;
        var highest = int.MinValue;
        var overlappedOnce = false;
        var verticeAmount = _collisionObjects!.Sum(o => o.Polygon.Length);
        isShop = false;

        foreach (IStickerArea stickerArea in StickerArea.Areas)
        {
            int requirement = 0;
            if (stickerArea.VerticeRequirementForStickers == IStickerArea.VerticeRequirement.Single)
            {
                requirement = 1;
            }
            else if (stickerArea.VerticeRequirementForStickers == IStickerArea.VerticeRequirement.Quarter)
            {
                requirement = verticeAmount / 4;
            }
            else if (stickerArea.VerticeRequirementForStickers == IStickerArea.VerticeRequirement.All)
            {
                requirement = verticeAmount;
            }

            if (stickerArea is Control {Visible: true} areaControl && areaControl.IsVisibleInTree())
            {
                var isMouseOver = this.IsMouseOverControl(stickerArea.MouseArea);
                if (!overlappedOnce || isMouseOver) 
                {
                    var vertices = this.VerticeAmountOverControl(stickerArea.VerticeArea);
                    if (vertices >= requirement)
                    {
                        var index = areaControl.GetNodeHierarchyIndex(GetTree().Root);
                        if (isMouseOver && !overlappedOnce)
                        {
                            overlappedOnce = true;
                            highest = areaControl.ZIndex;
                            highestIndex = index;
                            highestControl = stickerArea.StickerParent;
                        }
                        else if (highest < areaControl.ZIndex)
                        {
                            highest = areaControl.ZIndex;
                            highestIndex = index;
                            highestControl = stickerArea.StickerParent;
                        }
                        else if(areaControl.ZIndex == highest && highestIndex < index)
                        {
                            highest = areaControl.ZIndex;
                            highestIndex = index;
                            highestControl = stickerArea.StickerParent;
                        }
                    }
                }
            }
        }

        // Stored for Drop, which refuses to place a sticker onto a SellArea.
        isShop = highestControl is SellArea;

        return highestControl;
    }

    public bool IsMouseOver()
    {
        return IsMouseOver(GetGlobalMousePosition());
    }

    /// <summary>
    /// Runs a physics point query at the viewport mouse position over areas and bodies, so hits
    /// follow the alpha-shaped colliders rather than the control's rectangle.
    /// </summary>
    private bool IsMouseOver(Vector2 mousePosition)
    {
        var spaceState = GetWorld2D().DirectSpaceState;
        var query = new PhysicsPointQueryParameters2D();
        query.Position = GetViewport().GetMousePosition();
        query.CollideWithAreas = true;
        query.CollideWithBodies = true;
        var result = spaceState.IntersectPoint(query);
        foreach (var objectInfo in result)
        {
            if (objectInfo["collider"].As<Node>() is StaticBody2D node && node == _collisionBody)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Scales the position by the multiplier and returns false outside the image. Otherwise it
    /// tests the pixel's alpha against 0.1, the same threshold used to build the colliders.
    /// </summary>
    private bool IsMouseOverNonTransparentPixel(Vector2 mousePos, Texture2D texture2d,
        float forgivenessMultiplier)
    {
        var image = texture2d.GetImage();
        image.Convert(Image.Format.Rgba8);

        var testPos = mousePos * forgivenessMultiplier;

        if (testPos.X < 0 || testPos.Y < 0 || testPos.X >= image.GetWidth() || testPos.Y >= image.GetHeight())
        {
            return false;
        }

        var pixel = image.GetPixel((int)testPos.X, (int)testPos.Y);

        return pixel.A > 0.1f;
    }

    /// <summary>
    /// Writes id, effect, parent path, local position, child index, size, name and rotation. The
    /// IsHolographic key holds the whole Effect value as an int, not a flag.
    /// </summary>
    public Godot.Collections.Dictionary<string, Variant> Save()
    {
        Godot.Collections.Dictionary<string, Variant> saveDictionary = new();
        saveDictionary.Add("StickerId", StickerId);
        saveDictionary.Add("IsHolographic", (int)this.StickerEffect);

        saveDictionary.Add("Parent", this.GetParent().GetPath()); //path to parent
        saveDictionary.Add("PosX", this.Position.X);
        saveDictionary.Add("PosY", this.Position.Y);
        saveDictionary.Add("Index", this.GetIndex());
        saveDictionary.Add("SizeX", this.Size.X);
        saveDictionary.Add("SizeY", this.Size.Y);
        saveDictionary.Add(Node.PropertyName.Name, this.Name);
        saveDictionary.Add(Node2D.PropertyName.Rotation, this.Rotation);

        return saveDictionary;
    }

    /// <summary>
    /// Save stores these values as integers, so renumbering them would change what saved stickers
    /// load as.
    /// </summary>
    public enum Effect
    {
        None = 0,
        Holographic = 1,
        Gold = 2,
        Disposable = 3,
        Worn = 4,
        Negative = 5,
        Aberrant = 6,
    }
}
