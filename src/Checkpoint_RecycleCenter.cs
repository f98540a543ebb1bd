/*
 * Shows one tutorial text box over the recycling center and hides it once the player presses next
 * or the center raises EventCompleted. The checkpoint is marked complete before the box appears.
 * It is therefore recorded as done however the wait below ends.
 */
using Godot;
using System.Collections;

public class Checkpoint_RecycleCenter : TutorialCheckpoint
{
    public override IEnumerator RunCheckpoint(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry,
        TutorialRunner.TutorialParameters tutorialParameters)
    {
        bool completed = false;
        RecyclingCenter recyclingEvent = (RecyclingCenter)Event;
        Control defaultPoint = recyclingEvent.GetNode("%TutorialBoxDefaultPoint") as Control;
        TextBox textBox = TextBox.Create(entry, defaultPoint.GlobalPosition, defaultPoint,
            "res://Art/UI/TextBox.tscn");
        // A z index of 3000 draws the box above the center's lower-indexed canvas items.
        textBox.ZIndex = 3000;

        TutorialRunner.CompleteCheckpoint(entry.Id);
        yield return textBox.Appear();
        
        completed = false;
        textBox.NextButton.ButtonUp += () => completed = true;
        System.Action onEventCompleted = null;
        // Removes itself after its first call and sets TutorialRunner.Running to false.
        onEventCompleted = () =>
        {
            completed = true;
            TutorialRunner.Running = false;
            recyclingEvent.EventCompleted -= onEventCompleted;
        };
        recyclingEvent.EventCompleted += onEventCompleted;

        while (!completed)
        {
            yield return null;
        }

        yield return textBox.Disappear();
    }
}
