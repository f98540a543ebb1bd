/*
 * Shows a tutorial box on the reward overlay, waits for its next button, hides the box and then
 * marks the checkpoint complete. No completion event is listened to, so the next button is the
 * only way forward.
 */
using System.Collections;

public class Checkpoint_RewardDefault : TutorialCheckpoint
{
    public override IEnumerator RunCheckpoint(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry,
        TutorialRunner.TutorialParameters tutorialParameters)
    {
        // This step reads Base rather than Event. The overlay itself, not the anchor control, is
        // passed in the slot where other checkpoints pass the anchor.
        RewardOverlay rewardOverlay = (RewardOverlay)Base;
        var defaultPoint = rewardOverlay.GetNode("%TutorialBoxDefaultPoint") as Godot.Control;
        TextBox textBox = TextBox.Create(entry.Dialogue1, entry.TexturePath, entry.GetVideoPath(),
            defaultPoint.GlobalPosition, rewardOverlay, "res://Art/UI/TextBox.tscn");
        
        yield return textBox.Appear();
        
        bool completed = false;
        textBox.NextButton.ButtonUp += () => completed = true;

        while (!completed)
        {
            yield return null;
        }
        
        yield return textBox.Disappear();
        TutorialRunner.CompleteCheckpoint(entry.Id);
    }
}
