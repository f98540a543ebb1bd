/*
 * Moves a paw between a hidden spot and a card along per-axis curves, in hide, idle-hover, stalk
 * or catch mode. OnHover, OnDrag and OnNoCardSelected choose the mode and restart a transition
 * from the current position, and _Process then advances it each frame through UpdatePosition. All
 * modes share _t, the start position and the hide-after flag, so every new transition must reset
 * all three. CatchCard moves the paw itself, puts a copy of the card at CardPoint, waits for the
 * slap animation and then hides the paw.
 */
using System.Collections;
using Godot;

public partial class FieldEffect_CatPaw : Node2D
{
    public enum State
    {
        Hide,
        Idle,
        Stalk,
        Catch
    }

    public State AnimationState = State.Hide;
    public Card TargetCard = null;

    public bool HoldsCard = false;
    

    [Export] public Control CardPoint;
    [Export] private AnimationPlayer _animationPlayer;
    public AnimationPlayer AnimationPlayer => _animationPlayer;

    [Export] private Curve _idleHoverX;
    [Export] private Curve _idleHoverY;
    [Export] private double _idleTransitionDuration = 0.3;
    [Export] private Curve _stalkX;
    [Export] private Curve _stalkY;
    [Export] private double _stalkTransitionDuration = 0.3;
    [Export] private Curve _catchX;
    [Export] private Curve _catchY;
    [Export] private double _catchTransitionDuration = 1;
    [Export] private Curve _hideX;
    [Export] private Curve _hideY;
    [Export] private double _hideTransitionDuration = 0.3;
    [Export] private Vector2 _idleOffset;
    [Export] private Vector2 _stalkOffset;
    [Export] private Vector2 _catchOffset;
    [Export] private Vector2 _hidePosition;

    private bool _catchingCard = false;

    /// <summary>
    /// Transition progress from 0 to 1, at which the curves are sampled. It is capped at 1, so
    /// after arrival the paw keeps following the target's current position.
    /// </summary>
    private double _t = 0;
    private Vector2 _transitionStartPosition = new();
    /// <summary>
    /// Set only for the move to the hide position, so the paw turns invisible once that move ends.
    /// </summary>
    private bool _hideAfterTransition = false;

    public override void _Ready()
    {
        GlobalPosition = _hidePosition;
    }


    public override void _Process(double delta)
    {
        switch (AnimationState)
        {
            case State.Hide:
                UpdatePosition(_hideX, _hideY, _hidePosition, delta, _hideTransitionDuration);
                break;
            case State.Idle:
                UpdatePosition(_idleHoverX, _idleHoverY, TargetCard.GlobalPosition + _idleOffset, delta, _idleTransitionDuration);
                break;
            case State.Stalk:
                UpdatePosition(_stalkX, _stalkY, TargetCard.GlobalPosition + _stalkOffset, delta, _stalkTransitionDuration);
                break;
            case State.Catch:
                // In this mode the CatchCard loop moves the paw, so _Process does nothing.
                break;
        }
    }

    
    public void OnNoCardSelected()
    {
        _t = 0;
        TargetCard = null;
        AnimationState = State.Hide;
        _transitionStartPosition = GlobalPosition;
        _hideAfterTransition = true;
        _animationPlayer.SpeedScale = 1;
        _animationPlayer.Play("FieldEffect_CatPaw_Idle_Animation");
    }

    public void OnHover(Card card)
    {
        Visible = true;
        _t = 0;
        TargetCard = card;
        AnimationState = State.Idle;
        _transitionStartPosition = GlobalPosition;
        _hideAfterTransition = false;
        _animationPlayer.SpeedScale = 1;
        _animationPlayer.Play("FieldEffect_CatPaw_Idle_Animation");
    }

    public void OnDrag(Card card)
    {
        Visible = true;
        _t = 0;
        TargetCard = card;
        AnimationState = State.Stalk;
        _transitionStartPosition = GlobalPosition;
        _hideAfterTransition = false;
        _animationPlayer.SpeedScale = 1;
        _animationPlayer.Play("FieldEffect_CatPaw_Idle_Animation");
    }

    public void UpdatePosition(Curve xCurve, Curve yCurve, Vector2 targetPosition, double delta, double animationDurationInSeconds)
    {
        if (_t > 1)
            return;

        // A zero or negative duration finishes the move at once instead of dividing by it.
        if (animationDurationInSeconds <= double.Epsilon)
        {
            _t = 1;
        }
        else
        {
            // With delta 0.016, game speed 1 and duration 0.3, _t grows by about 0.053 per frame
            // and reaches 1 after about 19 frames.
            _t += delta * GameSettings.Instance.GameSpeed / animationDurationInSeconds;
        }

        _t = Mathf.Min(1, _t);

        var xDiff = xCurve.SampleBaked((float)_t);
        var yDiff = yCurve.SampleBaked((float)_t);


        // Each axis blends from start to target by its own curve value. A start X of 0, a target X
        // of 100 and a sample of 0.5 give X 50.
        var x = _transitionStartPosition.X + (targetPosition.X - _transitionStartPosition.X) * xDiff;
        var y = _transitionStartPosition.Y + (targetPosition.Y - _transitionStartPosition.Y) * yDiff;

        GlobalPosition = new Vector2(x, y);

        if (_hideAfterTransition && _t >= 1)
            Visible = false;
    }

    public IEnumerator CatchCard(Card card)
    {
        _t = 0;
        AnimationState = State.Catch;
        _transitionStartPosition = GlobalPosition;
        Visible = true;
        _hideAfterTransition = false;
        // Each yield waits one frame, so the caller must resume this iterator every frame for the
        // paw to move.
        while (_t < 1)
        {
            UpdatePosition(_catchX, _catchY, card.GlobalPosition + _catchOffset, GetProcessDeltaTime(), _catchTransitionDuration);
            yield return null;
        }

        HoldsCard = true;
        // The paw shows the copy at CardPoint. The original is detached from its parent and only
        // plays its rejected animation.
        var copyCard = CardFactory.CreateCopy(card, true);
        card.GetParent()?.RemoveChild(card);
        CardPoint.AddChild(copyCard);
        _animationPlayer.SpeedScale = GameSettings.Instance.GameSpeed;
        _animationPlayer.Play("FieldEffect_CatPaw_Slap_Animation");
        card.Play_Card_Rejected_Animation();

        while (_animationPlayer.IsPlaying() && _animationPlayer.CurrentAnimation == "FieldEffect_CatPaw_Slap_Animation")
            yield return null;

        // Snapping home first makes the next hide transition start and end in the same place, so
        // it only hides the paw.
        GlobalPosition = _hidePosition;
        copyCard.Visible = false;
        copyCard.QueueFree();
        OnNoCardSelected();
        HoldsCard = false;
    }
}
