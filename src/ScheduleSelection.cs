/*
 * Shows two candidate schedules read from the active core-loop section's JSON state, lets the
 * player pick one, and splices the picked schedule's section states into the run's state list.
 * InitializeEvent deserializes that data, fills both schedules, plays the appear animation and
 * queues the tutorial coroutines. A Selected signal from either schedule records the choice, adds
 * combat reward sections and notifies the scene tree, then runs a coroutine that moves the chosen
 * schedule onto ActiveScheduleView's transform. Only when that coroutine ends does the continue
 * button's container appear, and pressing the button raises EventCompleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Godot;

/// Event for selecting between two schedules.
[Tool]
public partial class ScheduleSelection : Control, IEvent, IView
{
    public event Action EventCompleted;

    [Export]
    public TopBar TopBar;

    [Export]
    public Schedule Schedule1;

    [Export]
    public Schedule Schedule2;

    [Export]
    public Control SelectionView;

    [Export]
    public Button ContinueButton;

    [Export]
    public Schedule ActiveScheduleView;

    [Export]
    public AnimationPlayer AnimationPlayer;

    public Schedule SelectedSchedule { get; private set; }

    public override void _Ready()
    {
        // The class is a [Tool], so this also runs inside the editor, where RunInfo and the
        // exported nodes must not be touched.
        if (Engine.IsEditorHint())
            return;

		this.TopBar.HideEvents();
        this.TopBar.HideWeek();

		ActiveScheduleView.AllowHoverEffects(false);
		ActiveScheduleView.Visible = false;

		SelectionView.Visible = false;
    }

    public void PrintCoreLoopState()
    {
        GD.Print(RunInfo.CoreLoopState.ToString());
    }

	public void InitializeEvent(string poolId, string[] parameters)
	{
        this.TopBar.HideEvents();
        this.TopBar.ShowWeek();

        ActiveScheduleView.Visible = false;

        // Hook up event callbacks.
        ContinueButton.Pressed += () =>
        {
            this.EventCompleted?.Invoke();
        };

        Schedule1.Selected += OnSchedule1Selected;
        Schedule2.Selected += OnSchedule2Selected;

        // Hides the continue button's grandparent container until SelectAnimations finishes, so
        // the event can't complete before a schedule is chosen and placed.
        ContinueButton.GetParent().GetParent<Control>().Visible = false;
        ActiveScheduleView.Visible = false;

        // Fetch the cached schedule data.
        if (!RunInfo.CoreLoopState.TryGetActiveSectionState(out var state))
            throw new System.Exception("Failed to acquire cached selection state data");

        // The active section's AdditionalStateInfoObject holds JSON whose property names must
        // match AdditionalData's, one section-state array per candidate schedule.
        var additionalData = JsonSerializer.Deserialize<AdditionalData>(state.AdditionalStateInfoObject);

        // Initialize base (pre-reward) schedules.
        Schedule1.Initialize(additionalData.Selection1SectionStates);
        Schedule1.Visible = true;
        Schedule1.AllowHoverEffects(true);

        Schedule2.Initialize(additionalData.Selection2SectionStates);
        Schedule2.Visible = true;
        Schedule2.AllowHoverEffects(true);

        AnimationPlayer.Play("ScheduleSelection_Animation_Selection_Appear_Animation");
        AnimationPlayer.Queue("ScheduleSelection_Animation_Selection_Idle_Animation");

		SelectionView.Visible = true;

        // Running stays true from here until the callback on the third tutorial step clears it.
        if (!TutorialRunner.HasCompletedCheckpoint(@"ScheduleSelection-1"))
        {
            TutorialRunner.Running = true;
        }

        CoroutineRunner.Enqueue(TutorialRunner.TryRun(@"ScheduleSelection-1", this));
        CoroutineRunner.Enqueue(TutorialRunner.TryRun(@"ScheduleSelection-2", this));
        CoroutineRunner.Enqueue(TutorialRunner.TryRun(@"ScheduleSelection-3", this, () =>
        {
            TutorialRunner.Running = false;
        }));
    }

    public struct AdditionalData
    {
        public CoreLoopSectionState[] Selection1SectionStates { set; get; }
        public CoreLoopSectionState[] Selection2SectionStates { set; get; }
    }

    /// <summary>
    /// Records the choice before starting the animation, so RunInfo and the DayScheduleChanged
    /// notification are already updated while the schedule moves.
    /// </summary>
    private void OnSchedule1Selected()
    {
        // Disable interactivity
        Schedule1.AllowHoverEffects(false);
        this.TopBar.HideWeek();

        GD.Print("SELECTED 1");
        // Store info of selected schedule.
        this.SelectedSchedule = this.Schedule1;

		// Record the current selection to RunInfo.
		RecordSelection();

		// Perform animations.
		CoroutineRunner.Run(this.SelectAnimations(this.Schedule1));

        SelectionView.Visible = false;
    }

    private void OnSchedule2Selected()
    {
        // Disable interactivity
        Schedule2.AllowHoverEffects(false);
        this.TopBar.HideWeek();

        GD.Print("SELECTED 2");
        // Store info of selected schedule.
        this.SelectedSchedule = this.Schedule2;

		// Update run info.
		RecordSelection();

		// Perform animations.
		CoroutineRunner.Run(this.SelectAnimations(this.Schedule2));

        SelectionView.Visible = false;
    }

    private IEnumerator SelectAnimations(Schedule schedule)
    {
        var transitionDuration = 0.6f;
        // Matching the pivot makes rotation and scale interpolate around the same point the target
        // view uses.
        schedule.PivotOffset = this.ActiveScheduleView.PivotOffset;

        // Bind schedule to ActiveScheduleView
        schedule.Reparent(this.ActiveScheduleView.GetParent());

        // Slot schedule into position.
        var secondsPassed = 0f;
        // Read after Reparent, so the start values are in the new parent's space, the same space
        // as ActiveScheduleView's end values.
        var startPosition = schedule.Position;
        var startRotation = schedule.Rotation;
        var startScale = schedule.Scale;

        var endRotation = this.ActiveScheduleView.Rotation;
        var endPosition = this.ActiveScheduleView.Position;
        var endScale = this.ActiveScheduleView.Scale;

        // Shortest signed angle between the two, so start 3.0 rad and end -3.0 rad give about
        // +0.28 rad instead of -6.0 rad.
        var rotationTranslation = Mathf.AngleDifference(startRotation, endRotation);
        var translation = endPosition - startPosition;
        var scaleTranslation = endScale - startScale;

        while (secondsPassed < transitionDuration)
        {
            secondsPassed += (float)GetProcessDeltaTime();

            // With a 0.6 s duration and 0.016 s frames, progress is about 0.027 per frame; the
            // clamp stops the last frame from passing 1.
            var progress = Mathf.Min(1, secondsPassed / transitionDuration);

            schedule.Position = startPosition + EaseInOutBack.Eval(progress) * translation;
            schedule.Rotation = startRotation + EaseInOutBack.Eval(progress) * rotationTranslation;
            schedule.Scale = startScale + EaseOutQuad.Eval(progress) * scaleTranslation;

            yield return null;
        }

        // Snaps to the exact target so the easing evaluation leaves no leftover offset.
        schedule.Position = endPosition;
        schedule.Rotation = endRotation;
        schedule.Scale = endScale;

        // Play the attach animation.
        yield return schedule.PlayStickAnimation();

        // Runs only after the stick animation coroutine has finished.
        schedule.ActiveInstance.PlayHighlightAnimation();

        ContinueButton.GetParent().GetParent<Control>().Visible = true;
    }

    /// <summary>
    /// Inserts the new states right after the active one, so if the active state sits at index 4
    /// the selected schedule's sections start at index 5.
    /// </summary>
    private void RecordSelection()
    {
        // Locate the state to extend.
        if (!RunInfo.CoreLoopState.TryGetActiveSectionState(out var state))
            throw new Exception("Failed to acquire active state");

		// Perform the update.
        int index = RunInfo.CoreLoopState.SectionStates.IndexOf(state) + 1;

        var updatedSnippet = this.AddCombatRewardStates(this.SelectedSchedule.SectionStates);

        RunInfo.CoreLoopState.SectionStates.InsertRange(index, updatedSnippet);

        // Print the data
        foreach (var orderedState in updatedSnippet)
            GD.Print($"Inserted run info record: {orderedState}");

		// Finally, propagate notification through tree for self and descendants.
        GetTree().Root.PropagateNotification(UtuNotifications.DayScheduleChanged);
    }

    /// <summary>
    /// Goes backward because inserting at i + 1 in the copy leaves the earlier indices unchanged;
    /// for [A combat, B, C combat] it first gives [A, B, C, R], then [A, R, B, C, R].
    /// </summary>
    private List<CoreLoopSectionState> AddCombatRewardStates(CoreLoopSectionState[] states)
    {
        var result = states.ToList();

        for (int i = states.Length - 1; i >= 0; i--)
        {
            var state = states[i];
            var eventData = GameDb.EventsRepository.GetEventData(state.EventId);

            // Continue if not combat
            if (eventData.EventTypeId !=  EventTypes.Combat)
                continue;

            // Attempt to fetch combat reward info.
            if (!GameDb.CombatPoolRepository.GetCombatPool(eventData.PoolId).TryGetRandom(null, null, out var entry))
                continue;

            // A drawn combat entry with no fixed pool, no random pool and no positive coin reward
            // adds no reward section.
            if (string.IsNullOrEmpty(entry.FixedRewardPoolId) && string.IsNullOrEmpty(entry.RandomRewardPoolId) && entry.CoinReward <= 0)
                continue;

            // Create a new CoreLoop state
            var additionalState = new CoreLoopSectionState
            {
                EventId = "_CombatReward",
                AdditionalStateInfoObject = string.Empty,
                HideInCalendarView = true,
                State = CoreLoopSectionState.EState.Incomplete,
                Day = state.Day,
            };

            result.Insert(i + 1, additionalState);
        }

        return result;
    }
}
