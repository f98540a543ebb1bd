using System;
using System.Collections;

/// <summary>
/// One choice of a story event, made by type name from the Script column of StorySelections.dat.
/// </summary>
public abstract class StorySelection
{
    public Story Story;
    public StorySelectionRepository.StorySelectionEntry Entry;

    /// <summary>
    /// 1 or 2; picks DialogueOutcome1 or DialogueOutcome2 and, in the chance selections, the branch
    /// that runs.
    /// </summary>
    protected int Outcome;

    /// <summary>
    /// Read once per selection when it is chosen; selections without a roll always give outcome 1.
    /// </summary>
    protected virtual int EvaluateOutcome => 1;

    public virtual object[] SubTextLocalizationParams => Array.Empty<object>();

    public virtual void Initialize()
    {
    }

    public virtual bool HasCardToShow(out Card card)
    {
        card = null;
        return false;
    }

    public virtual bool IsAvailable(out string message)
    {
        message = null;
        return true;
    }

    public abstract IEnumerator Run();

    /// <summary>
    /// Runs the chosen selection: rolls the outcome, starts the selection's dialogue event when it
    /// names one (otherwise the story's stays), plays the outcome's dialogue phase, then applies
    /// the selection's effect.
    /// </summary>
    public IEnumerator Select()
    {
        Outcome = EvaluateOutcome;

        if (!string.IsNullOrEmpty(Entry.DialogueEvent))
        {
            DialogueRunner.EndDialogueEvent();
            DialogueRunner.StartDialogueEvent(EventTypes.Story, Entry.DialogueEvent);
        }

        var dialoguePhase = Outcome == 1 ? Entry.DialogueOutcome1 : Entry.DialogueOutcome2;
        if (!string.IsNullOrEmpty(dialoguePhase))
        {
            yield return DialogueRunner.TryStartDialogue(dialoguePhase, Story);
        }

        yield return Run();
    }
}
