/*
 * Runs a plain tutorial step: one dialogue box from the entry, the tutor character explaining, and
 * no highlight. The step waits until the box's Next button is released, then hides the box,
 * returns the character to idle and completes the checkpoint.
 */
using System.Collections;
using System.Collections.Generic;
using Godot;
public class Checkpoint_CombatDefault : TutorialCheckpoint
{
    public override IEnumerator RunCheckpoint(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry, TutorialRunner.TutorialParameters tutorialParameters)
    {
        Game game = (Game)Event;
        Control tbOrigin = game.GetNode("%TutorialBoxDefaultPoint") as Control;

        TextBox textBox = TextBox.Create(
            content:entry.Dialogue1,
            texturePath: entry.TexturePath,
            videoPath: entry.GetVideoPath(),
            position: tbOrigin.GlobalPosition,
            parent: game);


        yield return textBox.Appear();
        Character tutorCharacter = game.GetCharacter(false);
        tutorCharacter.Play_Explain();

        bool completed = false;
        // Polls one frame at a time. Nothing else can end this step.
        textBox.NextButton.ButtonUp += () => completed = true;
        while(!completed) yield return null;

        yield return textBox.Disappear(true);

        tutorCharacter.Play_Idle();

        TutorialRunner.CompleteCheckpoint(entry.Id);

    }
}
