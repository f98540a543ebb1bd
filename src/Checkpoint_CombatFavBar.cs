/*
 * Runs the tutorial step about the fav bar. It shows a lower dialogue box and, when the entry has
 * a second dialogue, an upper box stacked directly on top of it. It frames the fav bar with a
 * highlight while the tutor character explains. Only the lower box's Next button ends the step.
 * After it is released, the highlight is freed, every shown box disappears together and the
 * checkpoint is completed.
 */
using System.Collections;
using System.Collections.Generic;
using Godot;
public class Checkpoint_CombatFavBar : TutorialCheckpoint
{
    public override IEnumerator RunCheckpoint(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry, TutorialRunner.TutorialParameters tutorialParameters)
    {
        Game game = (Game)Event;
        // Both boxes are shifted 50 units down from the default tutorial box point.
        Vector2 displacement = new Vector2(0, 50);
        Control tbOrigin = game.GetNode("%TutorialBoxDefaultPoint") as Control;
        PackedScene highlightAsset = GD.Load<PackedScene>("res://Art/UI/TutorialHighlight.tscn");

        Vector2 favBarSize = game.FavBar.Size * game.FavBar.Scale;
        Vector2 highlightOffset = new Vector2(80, 30);

        TextBox lowerTextBox = TextBox.Create(
            content: entry.Dialogue1, texturePath: entry.TexturePath, videoPath: entry.GetVideoPath(),
            position: tbOrigin.GlobalPosition+displacement,
            parent: game);
        lowerTextBox.Visible = true;

        TextBox upperTextBox = null;
        // An empty or null second dialogue means only the lower box is created, and upperTextBox
        // stays null. The null checks below depend on that.
        if (!string.IsNullOrEmpty(entry.Dialogue2))
        {
            upperTextBox = TextBox.Create(entry.Dialogue2, entry.TexturePath, videoPath: "",
                position: tbOrigin.GlobalPosition+displacement,
                parent: game);
            // Moving the upper box up by the lower box's height places its bottom edge on the
            // lower box's top edge. Its Next button is hidden so the pair reads as one panel with
            // one button.
            upperTextBox.Position = lowerTextBox.Position - new Vector2(0, lowerTextBox.Size.Y);
            upperTextBox.SetNextButtonVisibility(false);

            yield return CoroutineRunner.WaitAll(
                upperTextBox.Appear(),
                lowerTextBox.Appear()
                );
        }
        else  yield return lowerTextBox.Appear();

        Control highlight = highlightAsset.Instantiate() as Control;
        game.AddChild(highlight);

        highlight.GlobalPosition = game.FavBar.GlobalPosition - highlightOffset;
        // The 80×30 margin grows the frame by 160 in width and 60 in height around the scaled bar.
        highlight.Size = favBarSize + highlightOffset * 2;

        Character tutorCharacter = game.GetCharacter(false);
        tutorCharacter.Play_Explain();

        bool completed = false;
        lowerTextBox.NextButton.ButtonUp += () => completed = true;
        while(!completed) yield return null;

        highlight.Visible = false;
        highlight.QueueFree();

        if (upperTextBox != null)
        {
            yield return CoroutineRunner.WaitAll(
                upperTextBox.Disappear(true),
                lowerTextBox.Disappear(true));
        }
        else yield return lowerTextBox.Disappear(true);


        tutorCharacter.Play_Idle();

        TutorialRunner.CompleteCheckpoint(entry.Id);

    }
}
