using Godot;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;

/// <summary>
/// Story event screen: a background scene, the story's dialogue, then one choice from a box of
/// StorySelections whose outcome dialogue and effect end the event.
/// </summary>
public partial class Story : Control, IEvent, IView
{
    /// <summary>
    /// Dialogue phase played when the story opens, as "CombatStart" is for a match.
    /// </summary>
    private const string StartDialoguePhase = "StoryStart";

    [Export] public RewardOverlay RewardOverlay { get; set; }
    [Export] public StorySelectionBox SelectionBox { get; set; }
    /// <summary>
    /// Holds the background scene; its DialoguePoints and Characters register themselves for the
    /// dialogue.
    /// </summary>
    [Export] public Control BackgroundContainer { get; set; }
    [Export] public TopBar TopBar { get; set; }

    public event Action EventCompleted;

    private StoryEventPoolRepository.StoryEventRepositoryEntry _storyEvent;
    private readonly List<StorySelection> _selections = new();

    public override void _Ready()
    {
        RewardOverlay.Visible = false;
        SelectionBox.Visible = false;
    }

    public override void _Input(InputEvent @event)
    {
        if (@event is InputEventMouseButton { Pressed: true, ButtonIndex: MouseButton.Left } && !PauseMenu.IsPauseMenuOpen)
        {
            DialogueRunner.Advance();
        }
    }

    /// <summary>
    /// The id is the story pool id; the variant is chosen by the opponents of the nearest combats
    /// before and after this section.
    /// </summary>
    public void InitializeEvent(string id, string[] parameters)
    {
        string opponentBefore = null;
        string opponentAfter = null;
        if (RunInfo.CoreLoopState.TryGetActiveSectionState(out var state))
        {
            var index = RunInfo.CoreLoopState.SectionStates.IndexOf(state);
            opponentBefore = GetOpponentContext(index - 1, -1);
            opponentAfter = GetOpponentContext(index + 1, 1);
        }

        _storyEvent = GameDb.StoryEventPoolRepository.GetStoryEvent(id, opponentBefore, opponentAfter);

        SetBackground(_storyEvent.BackgroundScene);
        TopBar.Visible = !_storyEvent.HideTopBar;

        foreach (var entry in GameDb.StorySelectionRepository.GetStorySelections(_storyEvent.StorySelectionId, _storyEvent.RandomizedCount))
        {
            _selections.Add(GameDb.StorySelectionRepository.CreateResource(entry, this));
        }

        CoroutineRunner.Run(Run());
    }

    /// <summary>
    /// Replaces the background scene; an empty path only clears it.
    /// </summary>
    public void SetBackground(string scenePath)
    {
        foreach (var child in BackgroundContainer.GetChildren())
        {
            BackgroundContainer.RemoveChild(child);
            child.QueueFree();
        }

        if (string.IsNullOrEmpty(scenePath))
        {
            return;
        }

        BackgroundContainer.AddChild(GD.Load<PackedScene>(scenePath).Instantiate());
    }

    private IEnumerator Run()
    {
        DialogueRunner.EndDialogueEvent();
        DialogueRunner.StartDialogueEvent(EventTypes.Story, _storyEvent.DialogueEvent);

        // A story marked skippable plays its opening dialogue only until it has been seen once.
        var checkpoint = _storyEvent.GetCheckpoint();
        if (!_storyEvent.SkippableAfterFirstTime || !TutorialRunner.HasCompletedCheckpoint(checkpoint))
        {
            yield return DialogueRunner.TryStartDialogue(StartDialoguePhase, this);
            TutorialRunner.CompleteCheckpoint(checkpoint);
        }

        StorySelection selected = null;
        SelectionBox.DescriptionText.Text = Utu.Tr(_storyEvent.Description);
        foreach (var selection in _selections)
        {
            var storySelection = selection;
            var selectionUI = SelectionBox.AddSelection(storySelection, () => selected ??= storySelection);
            if (storySelection.HasCardToShow(out var card))
            {
                var tooltip = selectionUI.StorySelectionTooltip;
                tooltip.SetCard(card);
                selectionUI.TextPanel.MouseEntered += () => tooltip.Visible = true;
                selectionUI.TextPanel.MouseExited += () => tooltip.Visible = false;
            }
        }

        yield return SelectionBox.Appear();
        while (selected == null)
        {
            yield return null;
        }
        yield return SelectionBox.Disappear();

        yield return selected.Select();

        DialogueRunner.EndDialogueEvent();
        DialogueRunner.ClearDialoguePointsAndAnimations();
        EventCompleted?.Invoke();
    }

    /// <summary>
    /// Walks the sections from index in steps of step and gives the story context of the first
    /// combat's opponent, or null when there is none.
    /// </summary>
    private static string GetOpponentContext(int index, int step)
    {
        var sectionStates = RunInfo.CoreLoopState.SectionStates;
        for (var i = index; i >= 0 && i < sectionStates.Count; i += step)
        {
            var sectionState = sectionStates[i];
            if (sectionState.EventId == EventTypes.ScheduleSelection || sectionState.EventId == "_CombatReward")
                continue;
            if (GameDb.EventsRepository.GetEventData(sectionState.EventId).EventTypeId != EventTypes.Combat)
                continue;

            var combatPoolEntry = JsonSerializer.Deserialize<CombatPoolRepository.CombatPoolEntry>(sectionState.AdditionalStateInfoObject);
            return GameDb.OpponentRepository.GetOpponent(combatPoolEntry.OpponentId).GetStoryEventContext();
        }

        return null;
    }
}
