/*
 * Runs the two-part tutorial step about the fever bar. It frames the bar's inner progress bar with
 * a highlight. It shows the first dialogue box until its Next button is released, then the second
 * box until its Next button is released. The highlight stays up across both boxes and is freed
 * only after the second disappears. Then the character returns to idle and the checkpoint is
 * completed.
 */
using System.Collections;
using System.Collections.Generic;
using Godot;
public class Checkpoint_CombatFeverBar : TutorialCheckpoint
{
    public override IEnumerator RunCheckpoint(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry, TutorialRunner.TutorialParameters tutorialParameters)
    {

        Game game = (Game)Event;
        Control tbOrigin = game.GetNode("%TutorialBoxDefaultPoint") as Control;
        PackedScene highlightAsset = GD.Load<PackedScene>("res://Art/UI/TutorialHighlight.tscn");

        // The highlight is measured on the ProgressBar child, but scaled by the parent fever bar's
        // scale.
        Control feverBar = game.FeverBar.GetNode("ProgressBar") as Control;
        Vector2 feverBarSize = feverBar.Size * game.FeverBar.Scale;
        Vector2 highlightOffset = new Vector2(100, 50);

        TextBox textBox = TextBox.Create(
            content:entry.Dialogue1,
            texturePath: entry.TexturePath,
            videoPath: entry.GetVideoPath(),
            position: tbOrigin.GlobalPosition,
            parent: game);
        textBox.SetNextButtonVisibility(true);
        textBox.Arrow.Visible = true;

        TextBox textBox2 = TextBox.Create(
            content: entry.Dialogue2,
            texturePath:entry.TexturePath,
            videoPath:entry.GetVideoPath(),
            position: tbOrigin.GlobalPosition,
            parent: game);
        // The second box is built up front at the same point but hidden. Only its own Appear call
        // later brings it in, after the first box has gone.
        textBox2.Visible = false;
        textBox2.SetNextButtonVisibility(true);
        textBox2.Arrow.Visible = false;

        yield return textBox.Appear();

        Control highlight = highlightAsset.Instantiate() as Control;
        game.AddChild(highlight);

        highlight.GlobalPosition = feverBar.GlobalPosition - highlightOffset;
        highlight.Size = feverBarSize + highlightOffset * 2;

        Character tutorCharacter = game.GetCharacter(false);
        tutorCharacter.Play_Explain();

        bool completed = false;
        textBox.NextButton.ButtonUp += () => completed = true;
        while(!completed) yield return null;

        
        yield return textBox.Disappear(true);

        yield return textBox2.Appear();

        // The flag is reset before the second wait. Otherwise the first box's earlier release
        // would end this loop immediately.
        completed = false;
        textBox2.NextButton.ButtonUp += () => completed = true;
        while(!completed) yield return null;

        yield return textBox2.Disappear(true);

        highlight.Visible = false;
        highlight.QueueFree();

        tutorCharacter.Play_Idle();

        TutorialRunner.CompleteCheckpoint(entry.Id);

    }
}
