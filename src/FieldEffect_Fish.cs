/*
 * A clickable fish effect for a Godot 2D scene that swims between points along a curve, turns
 * first when the target lies behind it, and drifts with decaying velocity after each trip. Callers
 * drive it through Appear, MoveTo and Disappear, while the AnimationFinished handler set up in
 * _Ready moves the state machine on: a finished turn starts the stored trip and a finished
 * disappear hides the node. _Process moves the fish each frame according to State, scaled by the
 * game speed setting. Clicks reach OnClicked only while the mouse is over the child Area2D and no
 * card is hovered.
 */
using Godot;
using System;

[ScriptPath("res://Core/FieldEffects/FieldEffect_Fish.cs")]
public partial class FieldEffect_Fish : Node2D
{
    /// <summary>
    /// These names must match animations in the AnimPlayer library, since the finish handler and
    /// StartTravel compare against them.
    /// </summary>
    private static readonly StringName FishDisappearAnimation = "Fish_Disappear_Animation";
    private static readonly StringName FishAppearAnimation = "Fish_Appear_Animation";
    private static readonly StringName FishIdleAnimation = "Fish_Idle_Animation";
    private static readonly StringName FishTurnRightAnimation = "Fish_Turn_Right_Animation";
    private static readonly StringName FishTurnLeftAnimation = "Fish_Turn_Left_Animation";


    public bool IsHovered { get; private set; }
    [Export] public AnimationPlayer AnimPlayer;
    [Export] private Curve SwimCurve;
    [Export]private double _travelDuration = 0.0;
    [Export]private double _waterResistance = 2.0;
    public bool Disappearing;
    public double TravelDurationMultiplier = 1;
    public enum Direction
    {
        Left,
        Right
    }
    public enum AnimationState
    {
        Appear,
        Float,
        Travel,
        Turn,
        Disappear
    }

    public AnimationState State = AnimationState.Float;
    public double ChillTimer = 0;
    private Direction _direction = Direction.Left;
    private double _t = 0;
    private Vector2 _travelStartPos;
    public Vector2 TargetPosition;
    private Vector2 _velocity;
    private Vector2 _targetPositionAfterTurning;
    private CollisionObject2D _sprite = null;
    
    public Action<Vector2> OnClicked;
    
    public override void _Ready()
    {
        _sprite = GetNode("Area2D") as CollisionObject2D;
        _sprite.Connect(CollisionObject2D.SignalName.MouseEntered, Callable.From(OnMouseEntered));
        _sprite.Connect(CollisionObject2D.SignalName.MouseExited, Callable.From(OnMouseExited));
        // Every finished animation first resets State to Float; a finished turn then sets it back
        // to Travel through StartTravel.
        AnimPlayer.AnimationFinished += name =>
        {
            State = AnimationState.Float;
            if (name == FishAppearAnimation)
            {
                AnimPlayer.Play(FishIdleAnimation);
            }
            else if (name == FishDisappearAnimation)
            {
                Disappearing = false;
                Visible = false;
            }
            else if (name == FishTurnRightAnimation || name == FishTurnLeftAnimation)
            {
                StartTravel(_targetPositionAfterTurning);
            }
        };
    }

    public void OnMouseEntered()
    {
        IsHovered = true;
    }

    public void OnMouseExited()
    {
        IsHovered = false;
    }

    public override void _Input(InputEvent @event)
    {
        // Hovered cards take precedence, so a click over both a card and the fish is ignored here.
        if (!Card.CardsHovered)
        {
            if (IsHovered)
            {
                if (@event is InputEventMouseButton eventMouseButton)
                {
                    if (eventMouseButton.Pressed && eventMouseButton.ButtonIndex == MouseButton.Left)
                    {
                        OnClicked?.Invoke(GetGlobalMousePosition());
                        MusicManager.PlaySound("Fish_Click");
                    }
                }
            }
        }
    }

    public void Turn(float customSpeed = 1)
    {
        // Facing left plays the turn-right animation and the reverse; the direction flips at once,
        // before the animation ends.
        StringName animationToPlay = _direction == Direction.Left ? FishTurnRightAnimation : FishTurnLeftAnimation;
        
        AnimPlayer.Play(animationToPlay, customSpeed: customSpeed);
        State = AnimationState.Turn;
        _direction = _direction == Direction.Right ? Direction.Left : Direction.Right;
    }

    public void MoveTo(Vector2 position, bool instantTurn = false)
    {
        // The fish turns only when the target's X lies on the side it is not facing, so a target
        // straight above or below never triggers a turn.
        if (_direction == Direction.Right && position.X < Position.X || _direction == Direction.Left && position.X > Position.X)
        {
            _targetPositionAfterTurning = position;
            // An instant turn still plays the animation, at five times the normal speed.
            Turn(instantTurn ? 5 : 1);
        }
        else
        {
            StartTravel(position);
        }
    }

    public void Appear()
    {
        Disappearing = false;
        State = AnimationState.Appear;
        Visible = true;
        AnimPlayer.Stop();
        AnimPlayer.Play(FishAppearAnimation);
    }

    /// <summary>
    /// Makes the fish disappear, and sets Visible to false when the animation finishes.
    /// </summary>
    public void Disappear()
    {
        Disappearing = true;
        State = AnimationState.Disappear;
        AnimPlayer.Play(FishDisappearAnimation);
    }

    private void StartTravel(Vector2 position)
    {
        State = AnimationState.Travel;
        
        // Stopping idle first makes Play start it again from the beginning instead of continuing
        // it.
        if (AnimPlayer.CurrentAnimation == FishIdleAnimation)
            AnimPlayer.Stop();
        
        AnimPlayer.Play(FishIdleAnimation);
        _t = 0;
        _travelStartPos = Position;
        TargetPosition = position;
    }

    public override void _Process(double delta)
    {

        if (State == AnimationState.Travel)
            UpdateTravelPosition(delta);
        else if (_velocity.LengthSquared() > float.Epsilon)
        {
            float gameSpeed = GameSettings.Instance != null ? GameSettings.Instance.GameSpeed : 1f;
            Position += _velocity * gameSpeed;
            // Each frame divides velocity by 1 + resistance × speed × delta; with resistance 2,
            // speed 1 and delta 0.016 it keeps about 97% of its value.
            _velocity *= (float)(1 / (1 + (_waterResistance * gameSpeed * delta)));
        }
            
        if (ChillTimer > 0)
        {
            ChillTimer -= delta;
        }
    }

    public void UpdateTravelPosition(double delta)
    {
        // This handles a frame after the trip has already finished.
        if (_t >= 1)
        {
            State = AnimationState.Float;
            return;
        }
        
        float gameSpeed = GameSettings.Instance != null ? GameSettings.Instance.GameSpeed : 1f;
        
        // A zero duration finishes the trip in one frame and avoids dividing by zero. With
        // duration 2, multiplier 1, speed 1 and delta 0.5, _t grows by 0.25, so the trip takes
        // four frames.
        if (_travelDuration * TravelDurationMultiplier <= double.Epsilon)
            _t = 1;
        else
            _t += delta * gameSpeed / (_travelDuration * TravelDurationMultiplier);
        
        if (_t >= 1)
        {
            State = AnimationState.Float;
            // The rest timer gets a random value from 2 to 4 seconds and counts down in _Process.
            ChillTimer = 2 + (2 * GD.Randf());
        }

        _t = Mathf.Min(1, _t);
        // The same curve value drives both axes, so the path is a straight line and the curve only
        // shapes how fast the fish moves along it.
        float x = SwimCurve.SampleBaked((float)_t);
        float y = SwimCurve.SampleBaked((float)_t);

        float posX = _travelStartPos.X + (TargetPosition.X - _travelStartPos.X) * x;
        float posY = _travelStartPos.Y + (TargetPosition.Y - _travelStartPos.Y) * y;

        Vector2 lastPosition = Position;
        Position = new Vector2(posX, posY);
        
        if (State != AnimationState.Float)
        {
            // Dividing by the speed undoes the multiply in _Process. On the final frame State is
            // already Float, so the drift keeps the velocity from the frame before.
            _velocity = (Position - lastPosition) / gameSpeed;
        }
    }
}
