/*
 * Displays a combat tutorial box 150 pixels above the default tutorial point with its Next button
 * hidden, and keeps it up until the %TurnStart card-or-candy popup reports a selection; then it
 * hides the box, idles the tutor and completes the checkpoint.
 */
using Godot;
using System.Collections;

public class Checkpoint_CombatCardOrCandy : TutorialCheckpoint
{
    public override IEnumerator RunCheckpoint(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry, TutorialRunner.TutorialParameters tutorialParameters)
    {
        var game = (Game)Event;

        var tutorialBoxPoint = game.GetNode("%TutorialBoxDefaultPoint") as Control;

		var textBox = TextBox.Create(entry, tutorialBoxPoint.GlobalPosition + new Vector2(0, -150), tutorialBoxPoint);
        // With no Next button, the only way forward is making the popup choice.
        textBox.SetNextButtonVisibility(false);
        yield return textBox.Appear();

        var tutorCharacter = game.GetCharacter(false);
        tutorCharacter.Play_Explain();

        var turnStartPopup = game.GetNode("%TurnStart") as CardOrCandyPopup;
        while (!turnStartPopup.Selected) yield return null;

        yield return textBox.Disappear(true);

        tutorCharacter.Play_Idle();

        TutorialRunner.CompleteCheckpoint(entry.Id);
    }
}
