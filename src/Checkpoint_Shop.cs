/*
 * Shows one tutorial box in the shop and hides it when the player presses next or the shop raises
 * EventCompleted. The checkpoint is marked complete before the box appears, so the checkpoint
 * counts as done however the wait ends.
 */
using System.Collections;
using Godot;

public class Checkpoint_Shop : TutorialCheckpoint
{
    public override IEnumerator RunCheckpoint(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry,
        TutorialRunner.TutorialParameters tutorialParameters)
    {
        bool completed = false;
        Shop shop = (Shop)Event;
        Control defaultPoint = shop.GetNode("%TutorialBoxDefaultPoint") as Control;
        TextBox textBox = TextBox.Create(entry, defaultPoint.GlobalPosition, defaultPoint,
            "res://Art/UI/TextBox.tscn");
        // A z index of 3000 draws the box above the shop's lower-indexed canvas items.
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
            shop.EventCompleted -= onEventCompleted;
        };
        shop.EventCompleted += onEventCompleted;

        // The loop exits on whichever comes first, the next button or the shop event.
        while (!completed)
        {
            yield return null;
        }

        yield return textBox.Disappear();
    }
}
