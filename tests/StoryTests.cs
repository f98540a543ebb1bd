using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Xunit;

// DialogueRunner and TutorialRunner are static; only this class touches them, and it restores them.
public class StoryTests
{
    private static StorySelectionRepository.StorySelectionEntry Entry(string script, params string[] parameters) =>
        new() { Script = script, Parameters = parameters };

    [Fact]
    public void ChanceSelections_ShowTheOddsOfBothOutcomes()
    {
        var chance = new StorySelection_ChanceBetween { Entry = Entry(nameof(StorySelection_ChanceBetween), "A", "B", "30") };
        // The second value is 100 minus the chance: 30 gives 70.
        Assert.Equal(new object[] { 30, 70 }, chance.SubTextLocalizationParams);

        var spend = new StorySelection_SpendWithChance { Entry = Entry(nameof(StorySelection_SpendWithChance), "A", "B", "25", "10") };
        // Here the chance is the third parameter: 25 gives 75; the fourth is not shown.
        Assert.Equal(new object[] { 25, 75 }, spend.SubTextLocalizationParams);
    }

    [Fact]
    public void CreateResource_MakesTheSelectionNamedInTheScriptColumn()
    {
        var repository = new StorySelectionRepository();
        var entry = Entry(nameof(StorySelection_Empty));

        // The script column names the class to create; a null second argument is accepted.
        var selection = repository.CreateResource(entry, null);
        Assert.IsType<StorySelection_Empty>(selection);
        Assert.Same(entry, selection.Entry);

        // An unknown script name throws plain Exception carrying the name.
        var error = Assert.Throws<Exception>(() => repository.CreateResource(Entry("StorySelection_Missing"), null));
        Assert.Contains("StorySelection_Missing", error.Message);
    }

    [Fact]
    public void DialogueLine_WaitsForOneAdvanceWhileAnEventRuns()
    {
        // Private static state reached by reflection; the finally block resets it.
        var currentEvent = typeof(DialogueRunner).GetField("_currentDialogueEvent", BindingFlags.NonPublic | BindingFlags.Static);
        var waitForAdvance = typeof(DialogueRunner).GetMethod("WaitForAdvance", BindingFlags.NonPublic | BindingFlags.Static);
        IEnumerator Wait() => (IEnumerator)waitForAdvance.Invoke(null, null);

        try
        {
            // Without a dialogue event a press is ignored.
            DialogueRunner.EndDialogueEvent();
            var line = Wait();
            // The first MoveNext shows the line and yields; with no event, Advance is ignored and
            // it keeps yielding.
            Assert.True(line.MoveNext());
            DialogueRunner.Advance();
            Assert.True(line.MoveNext());

            currentEvent.SetValue(null, new DialogueEventsRepository.DialogueEventsRepositoryEntry { Id = "Talk" });
            DialogueRunner.Advance();
            // Once an event is set, one Advance ends the waiting line.
            Assert.False(line.MoveNext());

            // One press advances one line only, and a press before a line is shown does not count.
            var nextLine = Wait();
            Assert.True(nextLine.MoveNext());
            // The press used by the earlier line is not carried over.
            Assert.True(nextLine.MoveNext());
            DialogueRunner.Advance();
            var thirdLine = Wait();
            Assert.True(thirdLine.MoveNext());
        }
        finally
        {
            // Clears the event so other tests start with no dialogue running.
            DialogueRunner.EndDialogueEvent();
        }
    }

    [Fact]
    public void TutorialCheckpoint_RunsOnlyWhileOnAndNotYetCompleted()
    {
        var completed = (HashSet<string>)typeof(TutorialRunner).GetField("CompletedCheckpoints", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        var wasRunning = TutorialRunner.Running;
        try
        {
            TutorialRunner.Running = false;
            // With Running off nothing runs, even when checkpoints are ignored.
            Assert.False(TutorialRunner.TryRun("Shop-1", null, ignoreCheckpoints: true).MoveNext());

            TutorialRunner.Running = true;
            completed.Add("Shop-1");
            // A completed checkpoint blocks both TryRun and TryRunOutsideEvent.
            Assert.False(TutorialRunner.TryRun("Shop-1", null).MoveNext());
            Assert.False(TutorialRunner.TryRunOutsideEvent("Shop-1", null).MoveNext());
            Assert.True(TutorialRunner.HasCompletedCheckpoint("Shop-1"));
            // Checkpoint ids compare case-sensitively.
            Assert.False(TutorialRunner.HasCompletedCheckpoint("shop-1"));
        }
        finally
        {
            // The checkpoint set and Running are static, so both are restored.
            completed.Remove("Shop-1");
            TutorialRunner.Running = wasRunning;
        }
    }
}
