/*
 * Runs a sell zone that plays appear and disappear clips when shown or hidden, and switches
 * between default and hover clips while a sticker is held over it. ShowSellArea and HideSellArea
 * flip _isShown, mouse filtering and the clips, and fire StartShow or StartHide. _Process polls
 * IsHoveredWithSticker each frame while shown to pick the clip. Entering and leaving the tree
 * registers and unregisters the node as a sticker area.
 */
using Godot;
using System;

[Tool]
public partial class SellArea : Control, IStickerArea
{
    public Action StartShow;
    public Action StartHide;

    #region Enums
    private enum AnimationState { Hover, Default }
    #endregion

    #region Exports

    [Export]
    public AnimationPlayer AnimationPlayer;

    [Export]
    public Label[] PriceLabels;

    #endregion

    #region Public Static Properties

    /// <summary>
    /// Set in _Ready outside the editor; Dispose clears it only while it still points at this node.
    /// </summary>
    public static SellArea Instance { get; private set; }

    #endregion

    #region Public properties

    public bool IsHovered { get; private set; }

    #endregion

    #region IStickerArea Implementation

    public IStickerArea.VerticeRequirement VerticeRequirementForStickers => IStickerArea.VerticeRequirement.Quarter;
    public Control StickerParent => this;
    public Control VerticeArea => this;
    public Control MouseArea => this;
    private bool _isShown;
    private AnimationState _animationState;
    /// <summary>
    /// Nothing in this class sets it; _Process reads it each frame, separately from the mouse-only
    /// IsHovered.
    /// </summary>
    public bool IsHoveredWithSticker;

    #endregion

    public override void _Ready()
    {
        // The class is a Tool, so this guard keeps the editor from taking Instance, hiding the
        // node or connecting signals.
        if (Engine.IsEditorHint()) return;

        Instance = this;
        Visible = false;
        _animationState = AnimationState.Default;

        // These signals only arrive while MouseFilter is Stop, which ShowSellArea sets.
        Connect(SignalName.MouseEntered, new Callable(this, MethodName.OnMouseEntered));
        Connect(SignalName.MouseExited, new Callable(this, MethodName.OnMouseExited));

        foreach (var priceLabel in PriceLabels)
        priceLabel.Text = "1";
    }

    public override void _EnterTree()
    {
        ((IStickerArea)this).RegisterStickerArea();
    }

    public override void _ExitTree()
    {
        ((IStickerArea)this).UnregisterStickerArea();
    }

    private void OnMouseEntered() {
        IsHovered = true;
    }

    private void OnMouseExited()
    {
        IsHovered = false;
    }

    public void ShowSellArea()
    {
        // Repeated calls are no-ops, so the appear clip is not restarted and StartShow fires once
        // per show.
        if (_isShown) return;

        _isShown = true;
        AnimationPlayer.Play("Shop_SellArea_Appear_Animation");
        // The default clip starts on its own once the appear clip ends.
        AnimationPlayer.Queue("Shop_SellArea_Default_Animation");
        IsHovered = false;
        // Starting in Default matches the queued default clip, so the appear animation plays out
        // unless a sticker hovers after it finishes.
        _animationState = AnimationState.Default;
        Visible = true;
        MouseFilter = MouseFilterEnum.Stop;
        StartShow?.Invoke();
    }

    public void HideSellArea()
    {
        if (!_isShown) return;

        _isShown = false;
        // Ignore lets input pass through the area while it disappears.
        MouseFilter = MouseFilterEnum.Ignore;
        IsHovered = false;
        // Ends whatever clip is running before the disappear clip starts.
        AnimationPlayer.Stop();
        AnimationPlayer.Play("Shop_SellArea_Disappear_Animation");
        StartHide?.Invoke();
    }

    public override void _Process(double delta)
    {
        if (Engine.IsEditorHint()) return;

        if (!_isShown) return;

        var animation = AnimationPlayer.CurrentAnimation;

        // Skipping while the appear clip runs lets it finish first; setting Hover stops this
        // branch from restarting the clips every frame.
        if (IsHoveredWithSticker && _animationState == AnimationState.Default && animation != "Shop_SellArea_Appear_Animation")
        {
            GD.Print("PLAY HOVER");

            _animationState = AnimationState.Hover;
            AnimationPlayer.Play("Shop_SellArea_Hover_Start_Animation");
            AnimationPlayer.Queue("Shop_SellArea_Hover_Idle_Animation");
        }
        else if (!IsHoveredWithSticker && _animationState == AnimationState.Hover)
        {
            GD.Print("PLAY DEFAULT");

            _animationState = AnimationState.Default;
            AnimationPlayer.Play("Shop_SellArea_Default_Animation");
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (Engine.IsEditorHint()) return;

        // Disposing an older node must not clear a newer registered Instance.
        if (Instance == this)
        Instance = null;

        base.Dispose(disposing);
    }
}
