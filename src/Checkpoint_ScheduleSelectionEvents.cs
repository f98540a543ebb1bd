/*
 * Highlights the first schedule's hours, leaving out the first and the last, as one block while a
 * tutorial box is shown. Hover is disabled on both schedules throughout. The wait ends on the next
 * button or on the event's EventCompleted. The box then hides, the highlight is freed and hover is
 * restored before the checkpoint completes.
 */
using System.Collections;
using System.Linq;
using Godot;

public class Checkpoint_ScheduleSelectionEvents : TutorialCheckpoint
{
    public override IEnumerator RunCheckpoint(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry,
        TutorialRunner.TutorialParameters tutorialParameters)
    {
        bool completed = false;
        ScheduleSelection scheduleEvent = (ScheduleSelection)Event;
        scheduleEvent.Schedule1.AllowHoverEffects(false);
        scheduleEvent.Schedule2.AllowHoverEffects(false);

        Control defaultPoint = scheduleEvent.GetNode("%TutorialBoxDefaultPoint") as Control;
        TextBox textBox = TextBox.Create(entry, defaultPoint.GlobalPosition, defaultPoint,
            "res://Art/UI/TextBox_CraftingTutorial.tscn");

        // The range 1..^1 drops the first and last hour. With six hours it keeps indices 1 to 4.
        // With fewer than three hours no element remains, and the firstHour[0] read below fails.
        var firstHour = scheduleEvent.Schedule1.Hours[1..^1];

        textBox.ZIndex = 3000;
        yield return textBox.Appear();
        
        var firstFinalHour = firstHour[0];
        // The width comes from the first kept hour only, scaled.
        Vector2 highlightSize = firstFinalHour.Size * firstFinalHour.Scale;
        // The height is the sum of every kept hour's scaled height: four hours 40 tall at scale 1
        // give 160.
        highlightSize.Y = firstHour.Sum(h => h.Size.Y * h.Scale.Y);
        // The highlight is anchored at the first kept hour's global position and extends down by
        // the summed height.
        Control highlight = TutorialRunner.CreateHighlight(firstFinalHour.GlobalPosition, highlightSize, firstFinalHour);
        highlight.ZIndex = 3000;
		
        completed = false;
        textBox.NextButton.ButtonUp += () => completed = true;
        System.Action onEventCompleted = null;
        onEventCompleted = () =>
        {
            completed = true;
            TutorialRunner.Running = false;
            scheduleEvent.EventCompleted -= onEventCompleted;
        };
        scheduleEvent.EventCompleted += onEventCompleted;

        while (!completed)
        {
            yield return null;
        }

        yield return textBox.Disappear();
        // The highlight is freed after the box is gone, then hover returns.
        highlight.QueueFree();

        scheduleEvent.Schedule1.AllowHoverEffects(true);
        scheduleEvent.Schedule2.AllowHoverEffects(true);
        
        TutorialRunner.CompleteCheckpoint(entry.Id);
    }
}
