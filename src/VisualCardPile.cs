/*
 * Shows a card pile whose label tracks the card count, eases toward a hover pose while the mouse
 * is over its animation root, and plays hover and click sounds. If AllowToSee is set, releasing
 * the left button while hovered opens a full-screen view of its cards. The pile's CardAdded and
 * CardRemoved events refresh the label. _Process moves the root toward the rest or hover transform
 * every frame.
 */
using System.Linq;
using Godot;
using Godot.Collections;
using Array = Godot.Collections.Array;

[Tool]
public partial class VisualCardPile : CardPile
{
    /// <summary>
    /// Selects the label format: count only, or count over the player's or opponent's maximum hand
    /// size.
    /// </summary>
    public enum CalculationMode
    {
        Default,
        MaxHandSize,
        MaxHandSizeOpponent
    }

    [Export]
    public bool AllowToSee;

    public bool IsHovered { get; private set; }

    [Export]
    public string TitleText;

    [Export]
    public OutLineLabel? Label;

    [Export]
    private Vector2 _hoverOffset;

    [Export]
    private Vector2 _hoverScale;

    [Export]
    private float _hoverRotationOffset;

    [Export]
    private Control _animationRoot;

    [Export]
    private CalculationMode _calculationMode;

    [Export]
    private bool _cardOrderReversed;

    private Vector2 _startScale;

    private Vector2 _startPosition;

    private float _startRotation;

    private Game? _game;

    public override void _Ready()
    {
        // As a [Tool] script this also runs in the editor, where signal hookup and animation are
        // skipped.
        if (Engine.IsEditorHint())
        {
            return;
        }

        // Keeps the label in sync with later changes; the direct call sets it for the initial
        // contents.
        CardAdded += OnDeckChanged;
        CardRemoved += OnDeckChanged;
        UpdateLabel();

        _animationRoot.Connect("mouse_entered", new Callable(this, nameof(OnMouseEntered)));
        _animationRoot.Connect("mouse_exited", new Callable(this, nameof(OnMouseExited)));

        // The rest pose is fixed at zero offset, unit scale and no rotation, so hover values apply
        // relative to the parent's origin rather than any authored transform.
        _startPosition = Vector2.Zero;
        _startScale = Vector2.One;
        _startRotation = 0;

        _animationRoot.TooltipText = TitleText;

        if (AllowToSee)
        {
            _animationRoot.TooltipText = Utu.Tr(TitleText) + "\n(" + Utu.Tr("GAME_CARDPILE_TOOLTIP") + ")";
        }
    }

    public override void _Input(InputEvent @event)
    {
        if (IsHovered)
        {
            if (@event is InputEventMouseButton button)
            {
                // Fires on button release, not press.
                if (!button.Pressed && button.ButtonIndex == MouseButton.Left)
                {
                    MusicManager.PlaySound("UI_Press");

                    if (AllowToSee)
                    {
                        OpenView();
                    }
                }
            }
        }
    }

    public void SetGameReference(Game game)
    {
        _game = game;
    }

    public void OpenView()
    {
        var scene = GD.Load<PackedScene>("res://Core/CardPileView/CardPileView.tscn");
        var instance = scene.Instantiate<CardPileView>();
        var window = GetTree().Root;

        window.AddChild(instance);
        // The close callback detaches and frees the view instance it created.
        instance.Initialize(_game, _cardOrderReversed ? _cards.AsEnumerable().Reverse() : _cards, TitleText,
            () =>
            {
                window.RemoveChild(instance);
                instance.QueueFree();
            });
    }

    public override void _Process(double delta)
    {
        if (Engine.IsEditorHint())
        {
            return;
        }

        var hoverPos = _startPosition + _hoverOffset;
        var hoverScale = _startScale * _hoverScale;
        // The rotation offset is exported in degrees and converted here.
        var hoverRot = _startRotation + Mathf.DegToRad(_hoverRotationOffset);

        var targetPos = IsHovered ? hoverPos : _startPosition;
        var targetScale = IsHovered ? hoverScale : _startScale;
        var targetRot = IsHovered ? hoverRot : _startRotation;

        var delta_f = (float)delta;
        // Exponential easing keeps the approach speed independent of frame rate; at 60 fps, delta
        // 1/60 gives alpha = 1 - e^(-0.333) ≈ 0.28 per frame.
        var animAlpha = Mathf.Clamp(1f - Mathf.Exp(-20f * delta_f), 0f, 1f);
        _animationRoot.Position = _animationRoot.Position.Lerp(targetPos, animAlpha);
        _animationRoot.Scale = _animationRoot.Scale.Lerp(targetScale, animAlpha);
        // LerpAngle turns the short way around the circle.
        _animationRoot.Rotation = Mathf.LerpAngle(_animationRoot.Rotation, targetRot, animAlpha);
    }

    private void OnMouseEntered()
    {
        MusicManager.PlaySound("UI_combatscene_deckbutton_hover");
        IsHovered = true;
    }

    private void OnMouseExited()
    {
        MusicManager.PlaySound("UI_combatscene_deckbutton_unhover");
        IsHovered = false;
    }

    private void OnDeckChanged(Card _)
    {
        UpdateLabel();
    }

    private void UpdateLabel()
    {
        if (_calculationMode == CalculationMode.MaxHandSize)
        {
            // For example, 3 cards with a maximum of 10 reads "3/10".
            Label!.Text = $"{_cards.Count.ToString()}/{RunInfo.MaxHandSize}";
            return;
        }

        if (_calculationMode == CalculationMode.MaxHandSizeOpponent)
        {
            Label!.Text = $"{_cards.Count.ToString()}/{GameDb.Rules.MaxHandSize}";
            return;
        }

        Label!.Text = _cards.Count.ToString();
    }
}
