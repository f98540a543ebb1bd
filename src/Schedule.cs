using System;
using System.Collections;
using System.Linq;
using Godot;

/// <summary>
///     One day's plan: a column of hour slots, each holding a ScheduleEvent bar.
/// </summary>
public partial class Schedule : Control
{
    [Export] private Control[] _hourSlots;
    [Export] private PackedScene _scheduleEventScene;
    [Export] private Control _animationRoot;
    [Export] private AnimationPlayer _animationPlayer;
    [Export] private Vector2 _hoverScale = Vector2.One * 1.05f;
    [Export] private float _hoverRotationOffset;

    public event Action Selected;

    public CoreLoopSectionState[] SectionStates { get; private set; }

    /// <summary>
    /// The slots in use, one per section state.
    /// </summary>
    public Control[] Hours { get; private set; }

    /// <summary>
    /// The bar of the first incomplete section.
    /// </summary>
    public ScheduleEvent ActiveInstance { get; private set; }

    /// <summary>
    /// 1-based position of the active bar; 0 when every section is complete.
    /// </summary>
    public int CurrentHour { get; private set; }

    public int TotalHours => Hours.Length;

    public bool IsHovered { get; private set; }

    private bool _allowHoverEffects;

    public override void _Ready()
    {
        MouseEntered += () => IsHovered = true;
        MouseExited += () => IsHovered = false;
    }

    /// <summary>
    /// Shows today's schedule from the run's state, with the sections the calendar shows.
    /// </summary>
    public void Initialize(bool highlightActive)
    {
        // Hidden sections are dropped, and so is a completed ScheduleSelection, so a finished
        // choice takes no hour slot.
        var states = RunInfo.CoreLoopState.GetScheduleOfTheDay(RunInfo.Day)
            .Where(s => !s.HideInCalendarView)
            .Where(s => !(s.EventId == EventTypes.ScheduleSelection && s.State == CoreLoopSectionState.EState.CompletedOrWin))
            .ToArray();

        Initialize(states);

        // ActiveInstance is null when every section is complete, so nothing is highlighted then.
        if (highlightActive)
            ActiveInstance?.PlayHighlightAnimation();
    }

    public void Initialize(CoreLoopSectionState[] sectionStates)
    {
        SectionStates = sectionStates;
        // Capped by the slot count: 5 slots and 3 states give 3 hours, and slots 4 and 5 are
        // hidden.
        Hours = _hourSlots.Take(sectionStates.Length).ToArray();
        ActiveInstance = null;
        CurrentHour = 0;

        for (var i = 0; i < _hourSlots.Length; i++)
        {
            var slot = _hourSlots[i];
            // Old bars are cleared from every slot, including slots now hidden, so re-initialising
            // never stacks bars.
            foreach (var child in slot.GetChildren())
            {
                if (child is not ScheduleEvent)
                    continue;
                // Detached before QueueFree so the new bar is at once the slot's only
                // ScheduleEvent.
                slot.RemoveChild(child);
                child.QueueFree();
            }

            slot.Visible = i < sectionStates.Length;
            if (!slot.Visible)
                continue;

            var section = sectionStates[i];
            var instance = _scheduleEventScene.Instantiate<ScheduleEvent>();
            slot.AddChild(instance);

            // Any state but Incomplete, won or skipped, counts as past.
            var isPast = section.State != CoreLoopSectionState.EState.Incomplete;
            instance.Initialize(section, isPast ? ScheduleEvent.EState.Past : ScheduleEvent.EState.Upcoming);

            // Only the first incomplete section becomes active; later ones stay Upcoming.
            if (!isPast && ActiveInstance == null)
            {
                ActiveInstance = instance;
                CurrentHour = i + 1;
            }
        }
    }

    public void AllowHoverEffects(bool allow)
    {
        _allowHoverEffects = allow;
    }

    public IEnumerator PlayStickAnimation()
    {
        _animationPlayer.Play("Schedule_Stick_Animation");

        while (_animationPlayer.IsPlaying())
            yield return null;
    }

    public override void _Process(double delta)
    {
        var hovered = _allowHoverEffects && IsHovered;
        var targetScale = hovered ? _hoverScale : Vector2.One;
        var targetRotation = hovered ? Mathf.DegToRad(_hoverRotationOffset) : 0f;

        // Frame-rate independent easing: at 60 fps t ≈ 0.28, at 30 fps t ≈ 0.49, so both settle at
        // the same speed.
        var t = Mathf.Clamp(1.0f - Mathf.Exp(-20.0f * (float)delta), 0, 1);
        _animationRoot.Scale = _animationRoot.Scale.Lerp(targetScale, t);
        // LerpAngle turns the short way around.
        _animationRoot.Rotation = Mathf.LerpAngle(_animationRoot.Rotation, targetRotation, t);
    }

    public override void _Input(InputEvent @event)
    {
        if (!_allowHoverEffects || !IsHovered)
            return;

        // Fires on release of the left button, not on press.
        if (@event is InputEventMouseButton { Pressed: false, ButtonIndex: MouseButton.Left })
        {
            // Marked handled so no other node reacts to the same click.
            GetViewport()?.SetInputAsHandled();
            Selected?.Invoke();
        }
    }
}
