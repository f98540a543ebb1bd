/*
 * Drives a wandering bug sprite inside the rectangle from the origin to MoveArea. Each _Process
 * frame either counts down an idle wait or runs a move. A move first turns the bug to face a
 * random target, then slides it there while scaling it, both shaped by curves. Appear and
 * Disappear start animations on AnimPlayer, and the AnimationFinished handler from _Ready chains
 * appear into idle and hides the node after disappear. Hover flags set from the Area2D signals
 * decide whether a left click plays a sound.
 */
using System;
using Godot;

public partial class Bug : Control
{
    public Vector2 MoveArea;
    /// <summary>
    /// Duration of each phase in seconds: the turn takes _travelTime and the slide takes another
    /// _travelTime, so a move lasts about twice this value.
    /// </summary>
    [Export] private double _travelTime = 1f;
    [Export] public AnimationPlayer AnimPlayer;
    [Export] private Curve MoveTCurve;
    [Export] private Curve MoveCurveScale;
    [Export] private Curve TurnCurve;
    /// <summary>
    /// The idle wait is drawn uniformly between _idleTimeMin and _idleTimeMax, for example 2 + (5 -
    /// 2) * 0.5 = 3.5 seconds.
    /// </summary>
    [Export] private double _idleTimeMax;
    [Export] private double _idleTimeMin;
    private CollisionObject2D _sprite;
    private bool _isDisappearing;
    private double _idleTimer;
    private float _moveT;
    private float _turnT;
    private Vector2 _moveTargetPosition;
    private Vector2 _moveStartPosition;
    private float _moveTargetRotation;
    private float _moveStartRotation;
    /// <summary>
    /// _idleTimer starts at zero, so a bug processed before Appear starts moving on its first
    /// frame.
    /// </summary>
    private AnimationState _animationState = AnimationState.Idle;
    public bool IsHovered { get; private set; }

    public enum AnimationState
    {
        Idle,
        Move,
    }

    public override void _Ready()
    {
        _sprite = GetNode("Node2D/Sprite2D/Area2D") as CollisionObject2D;
        _sprite.Connect("mouse_entered", Callable.From(OnMouseEntered));
        _sprite.Connect("mouse_exited", Callable.From(OnMouseExited));
        // Appear leads into the looping idle animation, and Disappear ends with the node hidden
        // and _Process resumed.
        AnimPlayer.AnimationFinished += name =>
        {
            if (name == "Bug_Appear_Animation")
            {
                AnimPlayer.Play("Bug_Idle_Animation");
            }
            
            if (name == "Bug_Disappear_Animation")
            {
                _isDisappearing = false;
                Visible = false;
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
        // Card hover takes priority, so a bug under a hovered card ignores clicks.
        if (Card.CardsHovered)
            return;
        
        if(IsHovered == false)
            return;

        if (@event is InputEventMouseButton { Pressed: true, ButtonIndex: MouseButton.Left })
        {
            MusicManager.PlaySound("Bug_Click");
        }
    }

    public override void _Process(double delta)
    {
        if (GameSettings.Instance.ReduceTokenVisuals)
        {
            return;
        }
        if (_isDisappearing)
        {
            return;
        }
        
        if(_animationState == AnimationState.Idle)
        {
            _idleTimer -= delta;
            if (_idleTimer <= 0)
            {
                _moveStartPosition = Position;
                _moveTargetPosition = GetRandomPosition();
                _moveStartRotation = Rotation;
                // The target facing is the angle of the vector from the current position to the
                // target.
                _moveTargetRotation = (_moveTargetPosition - Position).Angle();
                AnimPlayer.Play("Bug_Move_Animation");
                _moveT = 0;
                _turnT = 0;
                _animationState = AnimationState.Move;
            }
        }

        if (_animationState == AnimationState.Move)
        {
            // Progress is checked before sampling, so the frame that reaches 1 starts a new idle
            // wait without moving further.
            if (_moveT >= 1)
            {
                // Picks a fresh wait in the same range that Appear uses.
                _idleTimer = _idleTimeMin + (_idleTimeMax - _idleTimeMin) * GD.Randf();
                AnimPlayer.Play("Bug_Idle_Animation");
                _animationState = AnimationState.Idle;
                return;
            }

            // Turning must finish before any movement starts, and both phases advance progress by
            // delta / _travelTime per frame.
            if (_turnT < 1)
            {
                Rotation = _moveStartRotation + (_moveTargetRotation - _moveStartRotation) * TurnCurve.SampleBaked(_turnT);
                _turnT += (float)(delta / _travelTime);
            }
            else
            {
                Position = _moveStartPosition + (_moveTargetPosition - _moveStartPosition) * MoveTCurve.SampleBaked(_moveT);
                // The same curve value sets X and Y, so scaling stays uniform over the slide.
                Scale = new Vector2(MoveCurveScale.SampleBaked(_moveT), MoveCurveScale.SampleBaked(_moveT));
                _moveT += (float)(delta / _travelTime);
            }
        }
    }
    
    public void Appear()
    {
        _isDisappearing = false;
        _idleTimer = _idleTimeMin + (_idleTimeMax - _idleTimeMin) * GD.Randf();
        // The starting facing comes from RunInfo.RNG, while the waits and targets come from
        // GD.Randf.
        Rotation = Mathf.Pi * 2 * RunInfo.RNG.Randf();
        Visible = true;
        // The Stop call makes the appear animation restart even if it is already playing.
        AnimPlayer.Stop();
        AnimPlayer.Play("Bug_Appear_Animation");
    }
    
    public void Disappear()
    {
        // This flag freezes _Process until the disappear animation finishes and the handler clears
        // it.
        _isDisappearing = true;
        AnimPlayer.Play("Bug_Disappear_Animation");
    }
    
    public Vector2 LimitToArea(Vector2 position)
    {
        // Clamps each axis to the range 0 to MoveArea, for example (-5, 300) with an area of (200,
        // 200) becomes (0, 200).
        return new Vector2(Math.Clamp(position.X, 0, MoveArea.X), Math.Clamp(position.Y, 0, MoveArea.Y));
    }
    
    private Vector2 GetRandomPosition()
    {
        return new Vector2(MoveArea.X * GD.Randf(), MoveArea.Y * GD.Randf());
    }
}
