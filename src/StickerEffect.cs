/*
 * Shows one sticker effect's text on a card, scales it up slightly on hover, and lets the player
 * drag it vertically. Initialize turns a resource and its counts into delegates that
 * SetDescription stores. UpdateDescription calls those delegates again each time it runs,
 * including on the font-size notification, so the labels show what the resource returns now.
 * Dragging runs through _Input: a left press while hovered starts it, mouse motion moves Position
 * on Y only, and a left release or an active sticker drag ends it, each raising the matching
 * event. Save records this node's scene, parent, position and identity.
 */
using System;
using System.Collections.Generic;
using Godot;

[Tool]
public partial class StickerEffect : Control, ISave
{
    /// <summary>
    /// Theme keys for RichTextLabel font sizes, held statically so every call reuses the same
    /// StringName.
    /// </summary>
    private static readonly StringName _normalFont = "normal_font_size";
    private static readonly StringName _boldFont = "bold_font_size";
    
    [Export] public float EffectRotation;
    [Export] public RichTextLabel RichTextLabel;  
    [Export] public Control SubTextContainer;
    [Export] public RichTextLabel SubRichTextLabel;  
    [Export] public Control SubTextTypeContainer;
    [Export] public RichTextLabel SubRichTextTypeLabel;  
    [Export] public Control Star;
    [Export] public Control EdgeHolo;  
    [Export] public Control EdgeGold;  
    [Export] public Control StickerIconMarginContainer;
    [Export] public RichTextLabel StickerIconLabel;  
    [Export] public Control TypeMarginContainer;
    [Export] public RichTextLabel TypeLabel;  
    [Export] public Control StickerMarginContainer;
    [Export] public RichTextLabel StickerLabel;  
    [Export] public Control StickerTypeMarginContainer;
    [Export] public RichTextLabel StickerTypeLabel;  
    [Export] public Control StickerSubLabelContainer;
    [Export] public RichTextLabel StickerSubLabel;  
    [Export] public Control StickerSubLabelTypeMarginContainer;
    [Export] public RichTextLabel StickerSubLabelTypeLabel;  
    
    // Cached values
    private Func<string> _cachedDescription;
    /// <summary>
    /// These delegates are called when UpdateDescription runs, not when stored, and are called
    /// without null checks, so SetDescription must run before UpdateDescription.
    /// </summary>
    private Func<string> _cachedTypeLabel;
    private Func<string> _cachedStickerIconLabel;
    /// <summary>
    /// Plain counts fixed at SetDescription time; only these decide which edge decoration shows.
    /// </summary>
    private int _cachedHoloCount;
    private int _cachedGoldCount;
    private Func<string> _cachedSubDescription;
    private Func<string> _cachedSubTypeLabel;
    private Func<string> _cachedStickerLabel;
    private Func<string> _cachedStickerTypeLabel;
    private Func<int> _cachedStickerHoloCount;
    private Func<int> _cachedStickerGoldCount;
    private Func<string> _cachedStickerSubLabel;
    private Func<string> _cachedStickerSubTypeLabel;
    
    /// <summary>
    /// Raised from _Input with this instance as the argument, in the order StartDrag, any number of
    /// Drag, then StopDrag.
    /// </summary>
    public event Action<StickerEffect> StartDrag;
    public event Action<StickerEffect> Drag;
    public event Action<StickerEffect> StopDrag;
    
    public int Priority { get; set; }
    public string StickerResourceType { get; set; }
    public AnimationPlayer AnimationPlayer { get; private set; }
    public bool IsHovered { get; private set; }
    /// <summary>
    /// Set from outside; while true, _Process grows this control even when it is not hovered
    /// itself.
    /// </summary>
    public bool RelatedStickerIsHovered { get; set; }
    public bool IsBeingDragged { get; private set; }
    public string[] Keywords { get; private set; }
    public bool IsDisabled { get; set; }
    /// <summary>
    /// One value shared by all instances, written by whichever instance last saw the mouse enter or
    /// leave.
    /// </summary>
    public static bool AnEffectIsHovered { get; private set; }

    public override void _Ready()
    {
        // A child named AnimationPlayer is required; _Process and the activation animation both
        // use it.
        AnimationPlayer = GetNode<AnimationPlayer>("AnimationPlayer") ?? throw new Exception("Failed to get AnimationPlayer in 'StickerEffect'"); ;
        
        Connect(Control.SignalName.MouseEntered, new Callable(this, MethodName.OnMouseEntered));
        Connect(Control.SignalName.MouseExited, new Callable(this, MethodName.OnMouseExited));

        TooltipText = Utu.Tr("STICKEREFFECT_TOOLTIP");
        // If SetDescription has not run yet, there is no sub description, so its container starts
        // hidden. If it has run, UpdateText has already set this visibility.
        if (_cachedSubDescription == null)
		{
            SubTextContainer.Visible = false;
        }
        UpdateFontSize();
    }

    private void UpdateFontSize()
    {
        // Normal and bold text get the same size from the game setting, so bold text matches the
        // rest of the label.
        RichTextLabel.AddThemeFontSizeOverride(_normalFont, GameSettings.Instance.FontSize);
        RichTextLabel.AddThemeFontSizeOverride(_boldFont, GameSettings.Instance.FontSize);
        SubRichTextLabel.AddThemeFontSizeOverride(_normalFont, GameSettings.Instance.FontSize);
        SubRichTextLabel.AddThemeFontSizeOverride(_boldFont, GameSettings.Instance.FontSize);
    }

    public override void _Notification(int what)
    {
        // On the custom font-size notification, the overrides are applied again and all text is
        // rebuilt so the layout follows the new size.
        if (what == UtuNotifications.FontSizeChanged)
        {
            UpdateFontSize();
            UpdateDescription();
        }
    }

    public override GodotObject _MakeCustomTooltip(string forText)
    {
        // A fresh tooltip scene is loaded and created on each request. Returning null makes Godot
        // show its built-in tooltip when the scene's flag asks for it.
        Tooltip custom_tooltip = GD.Load<PackedScene>("res://Core/Tooltip/Tooltip.tscn").Instantiate<Tooltip>();
        
        if (custom_tooltip.UseDefaultTooltipInstead) return null;
        
        custom_tooltip.RichTextLabel.Text = forText;
        return custom_tooltip;
    }

    private void OnMouseEntered() 
    {
        MusicManager.PlaySound("StickerEffect_Hover");
        IsHovered = true;
        AnEffectIsHovered = true;
    }

    private void OnMouseExited() 
    {
        IsHovered = false;
        AnEffectIsHovered = false;
    }

    public override void _Input(InputEvent @event)
    {
        // Hover only counts while MouseFilter is Stop; otherwise it is cleared here, so the press
        // branch below cannot start a drag.
        if (IsHovered && MouseFilter != Control.MouseFilterEnum.Stop)
        {
		    IsHovered = false;
        }
        
        if (IsBeingDragged)
        {
            // The drag ends on a left release, or as soon as a sticker drag is active, so the two
            // drags never run together.
            if ((@event is InputEventMouseButton mouseButtonUp && !mouseButtonUp.Pressed && mouseButtonUp.ButtonIndex == MouseButton.Left) || Sticker.AStickerIsBeingDragged)
            {
                IsBeingDragged = false;
                StopDrag?.Invoke(this);
                MusicManager.PlaySound("StickerEffect_Drop");
                GetViewport().SetInputAsHandled();
            }
        }

        // This runs after the end check, so the release event that just ended a drag is not
        // treated as motion. Only Y moves: Relative is in screen units and is divided by the
        // global Y scale, e.g. 10 px of motion at global scale 2 moves Position by 5.
        if (IsBeingDragged && !Sticker.AStickerIsBeingDragged && @event is InputEventMouseMotion mouseMotion)
        {
            Position += new Vector2(0, mouseMotion.Relative.Y / this.GetGlobalScale().Y);
            Drag?.Invoke(this);
            GetViewport().SetInputAsHandled();
        }
        else if ((IsHovered && !Sticker.AStickerIsBeingDragged) && @event is InputEventMouseButton mouseButtonDown && mouseButtonDown.Pressed && mouseButtonDown.ButtonIndex == MouseButton.Left)
        { 
            // This is reached only through the else-if, so a single event cannot both move the
            // control and start a drag.
            IsBeingDragged = true;
            StartDrag?.Invoke(this);
            MusicManager.PlaySound("StickerEffect_Grab");
            GetViewport().SetInputAsHandled();
        }
    }

    public override void _Process(double delta)
    {
        // While an animation plays, Scale belongs to the animation and is left alone.
        if (!AnimationPlayer.IsPlaying())
        {
            // Frame-rate independent easing toward 1.05 or 1. At 60 fps, delta ≈ 0.0167, so the
            // factor is 1 − e^(−0.333) ≈ 0.28 and about 28% of the remaining gap closes each
            // frame.
            Scale = Scale.Lerp(RelatedStickerIsHovered || (IsHovered && !IsBeingDragged) ? new Vector2(1.05F, 1.05F) : Vector2.One, (float)(1 - Math.Exp(-20 * delta)));
            // Both axes take the clamped Y value, so the scale stays uniform and within [1, 1.05].
            Scale = new Vector2(Mathf.Clamp(Scale.Y, 1, 1.05f), Mathf.Clamp(Scale.Y, 1, 1.05f));
        }
    }

    public void Initialize(StickerEffect other)
    {
        // Only the resource type name is copied; no text or counts are copied.
        StickerResourceType = other.StickerResourceType;
    }

    public void Initialize(StickerEffectResource resource, int count, int holoBonus, int goldCount, float rotation, Card card)
    {
        // The runtime type name of the resource, which Save writes out.
        this.StickerResourceType = resource.GetType().ToString();

        this.EffectRotation = rotation;

        // The holo bonus is added to the base count for every resource getter, e.g. count 2 and
        // holoBonus 1 pass 3. The holo and gold counts are also passed unchanged to
        // SetDescription, where they decide edge visibility.
        int total = count + holoBonus;
        this.SetDescription(() => resource.GetCardDescription(total, card), holoBonus, goldCount, 
            () => resource.GetTypeLabel(total),
            () => resource.GetCardSubDescription(total), 
            () => resource.GetStickerIconLabel(total),
            () => resource.GetSubLabelType(total),
            () => resource.GetStickerLabel(total),
            () => resource.GetStickerTypeLabel(total),
            () => resource.GetStickerHoloCount(total, holoBonus, goldCount),
            () => resource.GetStickerGoldCount(total, holoBonus, goldCount),
            () => resource.GetStickerSubLabel(total),
            () => resource.GetStickerSubLabelType(total));
        
        // Unlike the text, keywords are computed once here and are not refreshed by
        // UpdateDescription.
        Keywords = resource.GetKeywords(total);
    }

    public void SetDescription(Func<string> description, int holoCount, int goldCount, Func<string> typeDescription, Func<string> subDescription, Func<string> stickerIconDescription, Func<string> subTypeDescription, Func<string> stickerLabelDescription, Func<string> stickerTypeLabelDescription, Func<int> stickerHoloCount, Func<int> stickerGoldCount, Func<string> stickerSubLabelDescription, Func<string> stickerSubTypeLabelDescription)
    {
        _cachedHoloCount = holoCount;
        _cachedGoldCount = goldCount;
        _cachedDescription = description;
        _cachedTypeLabel = typeDescription;
        _cachedStickerIconLabel = stickerIconDescription;
        _cachedSubDescription = subDescription;
        _cachedSubTypeLabel = subTypeDescription;
        _cachedStickerLabel = stickerLabelDescription;
        _cachedStickerTypeLabel = stickerTypeLabelDescription;
        _cachedStickerHoloCount = stickerHoloCount;
        _cachedStickerGoldCount = stickerGoldCount;
        _cachedStickerSubLabel = stickerSubLabelDescription;
        _cachedStickerSubTypeLabel = stickerSubTypeLabelDescription;
        // Text is rendered immediately, so the labels match the new delegates without waiting for
        // a notification.
        UpdateDescription();
    }
    public void UpdateDescription()
    {
        RichTextLabel.Text = _cachedDescription();
        // Gold wins over holo: gold 1 with holo 2 shows only the gold edge, while gold 0 with holo
        // 2 shows the holo edge.
        EdgeGold.Visible = _cachedGoldCount > 0;
        EdgeHolo.Visible =  EdgeGold.Visible == false && _cachedHoloCount > 0;
        
        // Each container is hidden when its delegate returns blank text, so an empty section takes
        // no space.
        UpdateText(StickerIconMarginContainer, StickerIconLabel, _cachedStickerIconLabel);
        UpdateText(TypeMarginContainer, TypeLabel, _cachedTypeLabel);
        UpdateText(SubTextContainer, SubRichTextLabel, _cachedSubDescription);
        UpdateText(SubTextTypeContainer, SubRichTextTypeLabel, _cachedSubTypeLabel);
        UpdateText(StickerMarginContainer, StickerLabel, _cachedStickerLabel);
        UpdateText(StickerTypeMarginContainer, StickerTypeLabel, _cachedStickerTypeLabel);
        UpdateText(StickerSubLabelContainer, StickerSubLabel, _cachedStickerSubLabel);
        UpdateText(StickerSubLabelTypeMarginContainer, StickerSubLabelTypeLabel, _cachedStickerSubTypeLabel);
    }

    private void UpdateText(Control parentControl, RichTextLabel targetLabel, Func<string> getText)
    {
        // The text is trimmed, so whitespace-only text counts as blank. getText must not return
        // null, because Trim would throw.
        string text = getText().Trim();
        bool visible = !string.IsNullOrEmpty(text) && !string.IsNullOrWhiteSpace(text);
        
        if (visible)
        {
            // A hidden label keeps its old text; the container's visibility is what hides it.
            targetLabel.Text = text;
        }
        
        parentControl.Visible = visible;
    }
    
    public void Play_StickerEffect_Activated_Animation()
    {
        // The animation speed follows the game-speed setting at the moment playback starts; later
        // changes to the setting do not affect an animation already playing.
        AnimationPlayer.SpeedScale = GameSettings.Instance.GameSpeed;
        AnimationPlayer.Play(new StringName("StickerEffect_Activated_Animation"));
    }
    
    public Godot.Collections.Dictionary<string, Variant> Save()
    {
        // The parent path and child index record where this node sits in the tree, and the
        // position is stored as separate X and Y floats.
        return new Godot.Collections.Dictionary<string, Variant>
        {
            { "Filename", SceneFilePath },
            { "Parent", GetParent().GetPath() },
            { "PosX", Position.X }, 
            { "PosY", Position.Y },
            { "Index", GetIndex()},
            { Node.PropertyName.Name.ToString(), Name},
            { "Priority", Priority },
            { "StickerResourceType", StickerResourceType }
        };
    }
}
