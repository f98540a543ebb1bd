/*
 * Points the player at the last hour of the first schedule. Hover effects on both schedules are
 * disabled while a text box and then a highlight over that hour are shown. The wait ends on the
 * next button or on EventCompleted from the schedule event. The box then hides, the highlight is
 * freed, hover returns and the checkpoint completes.
 */
using System.Collections;
using System.Linq;
using Godot;

public class Checkpoint_ScheduleSelectionCraft : TutorialCheckpoint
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

        // LINQ Last() throws InvalidOperationException when Hours is empty.
        Control lastHour = scheduleEvent.Schedule1.Hours.Last();
        
        yield return textBox.Appear();
		
        // The highlight appears once the box is up, sized to the hour's scaled on-screen size: 80
        // by 30 at scale 2 becomes 160 by 60.
        Control highlight = TutorialRunner.CreateHighlight(lastHour.GlobalPosition, lastHour.Size * lastHour.Scale, lastHour);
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
        // The highlight is freed only after the text box has finished its disappear step.
        highlight.QueueFree();

        // Turns back on the hover effects disabled at the start.
        scheduleEvent.Schedule1.AllowHoverEffects(true);
        scheduleEvent.Schedule2.AllowHoverEffects(true);
        
        TutorialRunner.CompleteCheckpoint(entry.Id);
    }
}
