/*
 * Walks the player through a two-step tutorial dialogue in the card game. The first box explains
 * and waits for Next. The second asks a yes/no question and stores the answer in
 * GameSettings.Instance.CardContinueButton, with No setting false and Yes setting true. The tutor
 * character explains during both boxes and returns to idle before the checkpoint is reported
 * complete by its id.
 */
using Godot;
using System.Collections;

public class Checkpoint_CardClickOption : TutorialCheckpoint
{
    public override IEnumerator RunCheckpoint(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry, TutorialRunner.TutorialParameters tutorialParameters)
    {
        // Event must be a Game; any other event type makes this cast throw an
        // InvalidCastException.
        var game = (Game)Event;

        var tutorialBoxPoint = game.GetNode("%TutorialBoxDefaultPoint") as Control;

        var textBox = TextBox.Create(
            entry.Dialogue1,
            entry.TexturePath,
            entry.GetVideoPath(),
            tutorialBoxPoint.GlobalPosition,
            game
        );
        textBox.ZIndex = 3000;
        yield return textBox.Appear();

        var tutorCharacter = game.GetCharacter(false);
        tutorCharacter.Play_Explain();

        // Set only by the Next handler, while the loop below polls it once per yielded frame.
        bool completed = false;
        textBox.NextButton.ButtonUp += () =>
        {
            completed = true;
        };

        while (!completed) yield return null;

        yield return textBox.Disappear(true);

        var selectionTextBox = TextBox.Create(
            entry.Dialogue2,
            entry.TexturePath,
            entry.GetVideoPath(),
            tutorialBoxPoint.GlobalPosition,
            game
        );
        // The previous button is repurposed as the No choice and the Next button as Yes.
        selectionTextBox.PreviousButton.Text = Utu.Tr("GAME_NOBUTTON");
        selectionTextBox.NextButton.Text = Utu.Tr("GAME_YESBUTTON");
        selectionTextBox.SetPreviousButtonVisibility(true);
        selectionTextBox.ZIndex = 3000;
        yield return selectionTextBox.Appear();

        tutorCharacter.Play_Explain();

        // The flag is reused for the second box, and resetting it is required, since the earlier
        // true would otherwise skip the yes/no wait entirely.
        completed = false;
        selectionTextBox.PreviousButton.ButtonUp += () =>
        {
            GameSettings.Instance.CardContinueButton = false;
            completed = true;
        };
        selectionTextBox.NextButton.ButtonUp += () =>
        {
            GameSettings.Instance.CardContinueButton = true;
            completed = true;
        };

        while (!completed) yield return null;

        yield return selectionTextBox.Disappear(true);

        tutorCharacter.Play_Idle();

        TutorialRunner.CompleteCheckpoint(entry.Id);
    }
}
