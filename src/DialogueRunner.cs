/*
 * Runs scripted dialogue from static state shared by every caller. StartDialogueEvent picks an
 * event entry by type and context and keeps it only if a percentage roll passes. Event scenes then
 * register, by character name, where each text box appears and which AnimationPlayer animates that
 * character. TryStartDialogue is a coroutine that shows the dialogue lines for one phase in turn,
 * playing start and end animations and waiting for an advance signal between lines. Initialise
 * must run before any registration, and EndDialogueEvent clears the event so later
 * TryStartDialogue calls do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Godot;

public static class DialogueRunner
{
    /// <summary>
    /// Stays null until a roll in StartDialogueEvent passes; a failed roll or a missing entry
    /// leaves any earlier event in place until EndDialogueEvent clears it.
    /// </summary>
    private static DialogueEventsRepository.DialogueEventsRepositoryEntry _currentDialogueEvent = null;
    public static DialogueEventsRepository.DialogueEventsRepositoryEntry CurrentDialogueEvent => _currentDialogueEvent;

    /// <summary>
    /// Keyed by character name: the text box position, and a scene path that replaces the default
    /// text box when not empty.
    /// </summary>
    private static Dictionary<string, (Vector2, string)> _dialogueBoxData;
    private static Dictionary<string, AnimationPlayer> _dialogueAnimationPlayers;

    /// <summary>
    /// Set by Advance or a text box's next button and consumed by WaitForAdvance.
    /// </summary>
    private static bool _advance = false;
    
    /// <summary>
    /// The dictionaries are null until this runs, so registering or clearing before it throws.
    /// </summary>
    public static void Initialise()
    {
        _dialogueBoxData = new();
        _dialogueAnimationPlayers = new();
    }

    public static void RegisterDialoguePosition(string name, Vector2 dialoguePosition, string textBoxOverride)
    {
        // The indexer overwrites, so registering a name again replaces its earlier position and
        // override.
        _dialogueBoxData[name] = (dialoguePosition, textBoxOverride);
    }

    public static void RegisterDialogueAnimationPlayer(string name, AnimationPlayer animationPlayer)
    {
        _dialogueAnimationPlayers[name] = animationPlayer;
    }

    public static void ClearDialoguePointsAndAnimations()
    {
        _dialogueBoxData.Clear();
        _dialogueAnimationPlayers.Clear();
    }

    public static void StartDialogueEvent(string eventType, string context = "")
    {
        _advance = false;
        GD.Print($"Trying to start dialogue event type: {eventType}, context: {context}");
        if (GameDb.DialogueEventsRepository.TryGetEntry(eventType, context, out var dialogueEventEntry))
        {
            // PercentageChance is scaled to 0–1, so a chance of 25 compares the roll against 0.25.
            if (RunInfo.RNG.Randf() < dialogueEventEntry.PercentageChance / 100f)
            {
                _currentDialogueEvent = dialogueEventEntry;
                GD.Print("Started dialogue event " + dialogueEventEntry.Id);
            }
        }
    }

    public static void Advance()
    {
        if (_currentDialogueEvent != null)
        {
            _advance = true;
        }
    }

    /// <summary>
    /// Clearing first ignores any Advance made before the wait began, and clearing after gives the
    /// next line a fresh wait.
    /// </summary>
    private static IEnumerator WaitForAdvance()
    {
        _advance = false;
        while (!_advance)
        {
            yield return null;
        }
        _advance = false;
    }

    /// <summary>
    /// Does nothing without a current event; otherwise each entry runs appear, wait, end
    /// animations, disappear before the next begins.
    /// </summary>
    public static IEnumerator TryStartDialogue(string eventPhase, Node textBoxParent)
    {
        if (_currentDialogueEvent == null)
            yield break;
        
        // wait for a second for the dialogue event scene to load and register its dialogue markers
        yield return new WaitForSeconds(1f);
        var dialogueEvents = GameDb.DialogueRepository.GetEntries(_currentDialogueEvent.DialogueId, eventPhase);

        foreach(var entry in dialogueEvents)
        {
            UpdateBG(entry);

            GD.Print("Started dialogue " + entry.Id);
            // Every speaking character needs a registered box position, or the whole coroutine
            // stops with this exception.
            if (!_dialogueBoxData.ContainsKey(entry.Character))
                throw new InvalidOperationException($"No dialogue box location found for {entry.Character}. Check Dialogue config and event scene.");

            var overridePath = _dialogueBoxData[entry.Character].Item2;
            // For example, an empty override gives the default TextBox scene, and any other path
            // is used as given.
            var scenePath = string.IsNullOrEmpty(overridePath)
                ? "res://Art/UI/TextBox.tscn"
                : overridePath;

            var textBox = TextBox.Create(entry.Dialogue, entry.ImagePath, "", entry.Name, 
                entry.NameIcon, _dialogueBoxData[entry.Character].Item1, textBoxParent, scenePath);
            
            // Scene changes can free these nodes while the coroutine is suspended, so each yield
            // is followed by a check and a break that ends the sequence without touching freed
            // nodes.
            var validityChecks = new List<Node>{textBox};

            foreach (var (animationPlayer, animationName) in entry.StartAnimations)
            {
                if (_dialogueAnimationPlayers.TryGetValue(animationPlayer, out var player))
                {
                    if (!string.IsNullOrEmpty(animationName))
                    {
                        if (player.HasAnimation(animationName))
                            player.Play(animationName);
                        else
                            GD.PrintErr($"Could not find animation {animationName} for story event {entry.Id} with character {animationPlayer}");
                        
                        // A player joins the checks only when a name is given, even if that
                        // animation was not found.
                        validityChecks.Add(player);
                    }
                }
                else
                    GD.PrintErr("Could not find dialogue animation player for " + animationPlayer);
                
            }
            
            textBox.SetNextButtonVisibility(entry.ShowNextButton);
            if (!AreObjectsValid(validityChecks)) break;
            yield return textBox.Appear();
            if (!AreObjectsValid(validityChecks)) break;
            
            // Without a next button, only an outside call to Advance ends the wait.
            if (entry.ShowNextButton)
                textBox.NextButton.Pressed += () => _advance = true;

            if (!AreObjectsValid(validityChecks)) break;
            yield return WaitForAdvance();
            if (!AreObjectsValid(validityChecks)) break;
            
            // Unregistered players and empty names are skipped here without logging.
            foreach (var (animationPlayer, animationName) in entry.EndAnimations)
            {
                if (_dialogueAnimationPlayers.TryGetValue(animationPlayer, out var player))
                {
                    if (!string.IsNullOrEmpty(animationName))
                    {
                        player.Play(animationName);
                    }
                }
            }
            
            if (!AreObjectsValid(validityChecks)) break;
            yield return textBox.Disappear();
        }
    }

    /// <summary>
    /// Swaps the background only when the entry names one and the active section is a Story event;
    /// the first Story child of the start scene receives it.
    /// </summary>
    private static void UpdateBG(DialogueRepository.DialogueRepositoryEntry entry)
    {
        if (string.IsNullOrEmpty(entry.BGScenePath))
            return;

        if (!RunInfo.CoreLoopState.TryGetActiveSectionState(out var state))
            return;
        
        var eventData = GameDb.EventsRepository.GetEventData(state.EventId);
        if (eventData.EventTypeId != EventTypes.Story)
            return;

        var storyInstance = StartScene.Instance.GetChildren().FirstOrDefault(evt => evt is Story) as Story;

        storyInstance?.SetBackground(entry.BGScenePath);
    }

    /// <summary>
    /// Returns false at the first freed node, and true for an empty list.
    /// </summary>
    private static bool AreObjectsValid(List<Node> nodes)
    {
        foreach (var node in nodes)
        {
            if (!GodotObject.IsInstanceValid(node))
                return false;
        }

        return true;
    }

    public static void EndDialogueEvent()
    {
        _currentDialogueEvent = null;
    }
}
