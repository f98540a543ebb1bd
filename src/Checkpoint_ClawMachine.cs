/*
 * Shows a single tutorial text box over the claw machine event, placed at its
 * %TutorialBoxDefaultPoint node, waits until Next is released, hides the box, then reports the
 * checkpoint complete.
 */
using Godot;
using System.Collections;

public class Checkpoint_ClawMachine : TutorialCheckpoint
{
    public override IEnumerator RunCheckpoint(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry, TutorialRunner.TutorialParameters tutorialParameters)
    {
        var clawMachineEvent = (ClawMachine)Event;

        var tutorialBoxPoint = clawMachineEvent.GetNode("%TutorialBoxDefaultPoint") as Control;

        var textBox = TextBox.Create(
            entry.Dialogue1,
            entry.TexturePath,
            entry.GetVideoPath(),
            tutorialBoxPoint.GlobalPosition,
            tutorialBoxPoint
        );
        yield return textBox.Appear();

        // Flipped by the Next handler and polled once per frame, so the coroutine stays suspended
        // until the player continues.
        bool completed = false;
        textBox.NextButton.ButtonUp += () =>
        {
            completed = true;
        };

        while (!completed) yield return null;

        yield return textBox.Disappear(true);

        TutorialRunner.CompleteCheckpoint(entry.Id);
    }
}
