/*
 * Shows the schedule with hover effects off and plays an appear animation chosen from the
 * schedule's current hour. After the animation finishes it highlights the schedule's active
 * instance and only then reveals the button that raises EventCompleted. InitializeEvent is empty,
 * so this view takes no setup from its pool id or parameters.
 */
using Godot;
using System;
using System.Collections;

public partial class ScheduleTransition : Control, IEvent, IView
{
    [Export]
    public Schedule Schedule;
    [Export]
    public Button LetsGoButton;
    [Export]
    public AnimationPlayer AnimationPlayer;

    public event Action EventCompleted;

    public override void _Ready()
    {

        Schedule.AllowHoverEffects(false);
        Schedule.Visible = true;
        Schedule.Initialize(false);

        // The button stays hidden until the appear animation and highlight have run, so
        // EventCompleted cannot be raised early.
        LetsGoButton.Visible = false;

        // Play appear animations sequentially
        CoroutineRunner.Run(PlayAnimations());
    }
    private IEnumerator PlayAnimations()
    {
        var currentTime = DetermineTime(Schedule.CurrentHour, Schedule.TotalHours);

        // The animation name is built from the time label, e.g. hour 2 gives
        // "ScheduleTransition_Afternoon_Appear_Animation".
        AnimationPlayer.Play("ScheduleTransition_" + currentTime + "_Appear_Animation");

        while (AnimationPlayer.IsPlaying())
        {
            yield return null;
        }

        GD.Print($"PLAY HIGHLIGHT ON: {Schedule.ActiveInstance.GetParent().Name}");

        Schedule.ActiveInstance.PlayHighlightAnimation();

        // The handler is attached here, after the animation, so one press raises EventCompleted
        // once for each subscriber.
        LetsGoButton.Pressed += () =>
        {
            EventCompleted?.Invoke();
        };


        LetsGoButton.Visible = true;
    }

    public void InitializeEvent(string poolId, string[] parameters)
    {
        // Does nothing, but it's needed because IEvent
    }

    /// <summary>
    /// Hours 1 to 4 map to their own labels, and any other hour, such as 0 or 5, falls back to
    /// "Day".
    /// </summary>
    private string DetermineTime(int currentHour, int totalHours)
    {
        return currentHour switch
        {
            1 => "BeforeNoon",
            2 => "Afternoon",
            3 => "Day",
            4 => "Evening",
            _ => "Day",
        };
    }

}
