/*
 * Points the player at the first hour of the first schedule. Hover effects on both schedules are
 * switched off, a text box appears, and a highlight is then drawn over that hour. The wait ends on
 * the next button or on the schedule event's EventCompleted. Afterwards the box hides, the
 * highlight is freed, hover is restored and the checkpoint completes, in that order.
 */
using System.Collections;
using Godot;

public class Checkpoint_ScheduleSelectionCombat : TutorialCheckpoint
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
        textBox.ZIndex = 3000;
        // Hours[0] needs at least one hour in the first schedule; an empty collection throws here.
        Control firstHour = scheduleEvent.Schedule1.Hours[0];
        yield return textBox.Appear();
		
        // The highlight is created only after the box has appeared. Its size is scaled to match
        // the hour on screen: an hour 100 by 40 at scale 1.5 gives a 150 by 60 highlight.
        Control highlight = TutorialRunner.CreateHighlight(firstHour.GlobalPosition, firstHour.Size * firstHour.Scale, firstHour);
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
        // The highlight is freed after the box has finished disappearing.
        highlight.QueueFree();

        // Restores the hover effects that were switched off at the start, before the checkpoint is
        // reported.
        scheduleEvent.Schedule1.AllowHoverEffects(true);
        scheduleEvent.Schedule2.AllowHoverEffects(true);
        
        TutorialRunner.CompleteCheckpoint(entry.Id);
    }
}
