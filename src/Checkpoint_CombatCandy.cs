/*
 * Runs the combat tutorial step about the candy bar as a coroutine. It shows the entry's first
 * dialogue box, then a second box whose arrow points past the bar's lower-right corner, and frames
 * the bar with a highlight. The tutor character explains until the second box's Next button is
 * released. Then the highlight is freed, both boxes vanish together and the checkpoint is
 * completed. The card-play-phase message override is set for the whole step and reset to an empty
 * string at the end.
 */
using System.Collections;
using System.Collections.Generic;
using Godot;
public class Checkpoint_CombatCandy : TutorialCheckpoint
{
    public override IEnumerator RunCheckpoint(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry, TutorialRunner.TutorialParameters tutorialParameters)
    {

        Game game = (Game)Event;
        TutorialRunner.CardPlayPhaseMessageOverride = Utu.Tr("MESSAGECARD_NOTYET");
        Control tbOrigin = game.GetNode("%TutorialBoxDefaultPoint") as Control;
        PackedScene highlightAsset = GD.Load<PackedScene>("res://Art/UI/TutorialHighlight.tscn");

        // The bar is measured as 70 units per candy by 86 high. For example, 3 candies give
        // 210×86, and with the 30-unit margin on each side the highlight becomes 270×146.
        Vector2 candyBarSize = new(game.PlayerCandyBar.CandyCount * 70, 86);
        Vector2 highlightOffset = new Vector2(30, 30);

        TextBox candyTextBox = TextBox.Create(entry.Dialogue2, null, "",
                    position: tbOrigin.GlobalPosition,
                    parent: tbOrigin);
        // Subtracting the arrow's position places the arrow just past the highlight's lower-right
        // corner: 60 beyond the bar's corner, which is 30 beyond the highlight's corner.
        candyTextBox.GlobalPosition = (game.PlayerCandyBar.GlobalPosition + candyBarSize + highlightOffset * 2) - candyTextBox.Arrow.Position;

        TextBox textBox = TextBox.Create(entry.Dialogue1,entry.TexturePath,entry.GetVideoPath(),
            position: tbOrigin.GlobalPosition,
            parent: tbOrigin);
        // The second box stays hidden until the first has finished appearing, so the two show in
        // sequence.
        candyTextBox.Visible = false;
        textBox.SetNextButtonVisibility(false);


        yield return textBox.Appear();
        candyTextBox.Visible = true;
        candyTextBox.Arrow.Visible = true;

        yield return candyTextBox.Appear();

        Control highlight = highlightAsset.Instantiate() as Control;
        game.AddChild(highlight);

        highlight.GlobalPosition = game.PlayerCandyBar.GlobalPosition - highlightOffset;
        highlight.Size = candyBarSize + highlightOffset * 2;

        Character tutorCharacter = game.GetCharacter(false);
        tutorCharacter.Play_Explain();

        bool completed = false;
        // Only the second box's Next button ends the wait, because the first box's button was
        // hidden above. The loop yields one frame at a time until that button is released.
        candyTextBox.NextButton.ButtonUp += () => completed = true;
        while (!completed) yield return null;

        highlight.Visible = false;
        highlight.QueueFree();

        yield return CoroutineRunner.WaitAll(
            textBox.Disappear(true),
            candyTextBox.Disappear(true)
            );

        tutorCharacter.Play_Idle();

        TutorialRunner.CompleteCheckpoint(entry.Id);
        TutorialRunner.CardPlayPhaseMessageOverride = "";

    }
}
