/*
 * Runs the tutorial step about ending the turn. It frames the End Turn button's container with a
 * highlight and shows a dialogue box. It waits until either the box's Next button or the End Turn
 * button is pressed. After completing the checkpoint, it raises the opponent's per-turn card limit
 * by one and registers a one-shot handler for the next opponent turn start.
 */
using System.Collections;
using System.Collections.Generic;
using Godot;
public class Checkpoint_CombatEndTurn : TutorialCheckpoint
{
    public override IEnumerator RunCheckpoint(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry, TutorialRunner.TutorialParameters tutorialParameters)
    {

        Game game = (Game)Event;
        Control tbOrigin = game.GetNode("%TutorialBoxDefaultPoint") as Control;
        PackedScene highlightAsset = GD.Load<PackedScene>("res://Art/UI/TutorialHighlight.tscn");

        Vector2 endTurnSize = game.EndTurnButton.ParentContainer.Size * game.EndTurnButton.ParentContainer.Scale;
        // The margin is wider horizontally. The highlight grows by 120 in width and 50 in height
        // around the scaled container size.
        Vector2 highlightOffset = new Vector2(60, 25);

        TextBox textBox = TextBox.Create(
            content:entry.Dialogue1,
            texturePath: entry.TexturePath,
            videoPath: entry.GetVideoPath(),
            position: tbOrigin.GlobalPosition,
            parent: game);
        textBox.SetNextButtonVisibility(true);

        Control highlight = highlightAsset.Instantiate() as Control;
        game.AddChild(highlight);

        highlight.GlobalPosition = game.EndTurnButton.ParentContainer.GlobalPosition - highlightOffset;
        highlight.Size = endTurnSize + highlightOffset * 2;

        bool completed = false;
        textBox.NextButton.Pressed += () => completed = true;
        // Pressing End Turn also removes the highlight and detaches this handler. The handler
        // therefore runs at most once, even if the player ends more turns later.
        void EndTurnPressed() { completed = true; highlight.Visible = false; highlight.QueueFree(); game.EndTurnButton.Pressed -= EndTurnPressed; }
        game.EndTurnButton.Pressed += EndTurnPressed;

        Character tutorCharacter = game.GetCharacter(false);
        tutorCharacter.Play_Explain();

        // The highlight and character animation are set up before the box appears. The End Turn
        // button can therefore already finish the step while the box is still animating in.
        yield return textBox.Appear();

        while(!completed) yield return null;

        yield return textBox.Disappear(true);


        tutorCharacter.Play_Idle();

        TutorialRunner.CompleteCheckpoint(entry.Id);

        game.OpponentMaxAmountCardPerTurn++;
        // Runs once, at the next opponent turn start. It sets the limit to -1 and detaches itself,
        // so the increment above lasts only until then.
        IEnumerator LimitOpponentCardsOnce()
        {
            game.OpponentMaxAmountCardPerTurn = -1;
            game.OpponentTurnStarted -= LimitOpponentCardsOnce;
            yield break;
        }
        game.OpponentTurnStarted += LimitOpponentCardsOnce;
    }

}
