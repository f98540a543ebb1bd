/*
 * Runs the tutorial step that has the player play a card. It hides the End Turn button, plays an
 * animated arrow at the screen centre and shows a dialogue box with no Next button. It then waits
 * on two game events in order: the play request succeeding, then the card resolving. The first
 * event dismisses the box and arrow. Only after the second event is the End Turn button shown
 * again and the checkpoint completed.
 */
using System.Collections;
using System.Collections.Generic;
using Godot;
public class Checkpoint_CombatPlayCard : TutorialCheckpoint
{
    public override IEnumerator RunCheckpoint(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry, TutorialRunner.TutorialParameters tutorialParameters)
    {

        Game game = (Game)Event;
        Control tbOrigin = game.GetNode("%TutorialBoxDefaultPoint") as Control;

        PackedScene arrowAsset = GD.Load<PackedScene>("res://Art/UI/Tutorial_Arrow_PlayCard.tscn");

        // The End Turn button stays hidden until the played card has resolved, so the turn cannot
        // be ended during this step.
        game.EndTurnButton.Hide();

        Node2D arrow = arrowAsset.Instantiate() as Node2D;
        game.AddChild(arrow);
        // Half the viewport size gives the screen centre in global coordinates.
        arrow.GlobalPosition = game.GetViewportRect().Size / 2f;
        AnimationPlayer animationPlayer = arrow.GetNode("AnimationPlayer") as AnimationPlayer;
        animationPlayer.Play("Tutorial_Arrow_PlayCard_Animation");

        TextBox textBox = TextBox.Create(entry, position: tbOrigin.GlobalPosition, parent: tbOrigin, scenepath: "res://Art/UI/TextBox.tscn");
        textBox.SetNextButtonVisibility(false);

        yield return textBox.Appear();

        Character tutorCharacter = game.GetCharacter(false);
        tutorCharacter.Play_Explain();

        bool playedCard = false;
        bool resolvedCard = false;


        // Runs when a play request succeeds. It sets the first flag, starts the box's exit without
        // waiting for it, frees the arrow and detaches itself, so it acts only once.
        void HandlePlayRequested()
        {
            playedCard = true;
            CoroutineRunner.Run(textBox.Disappear(true));
            arrow.QueueFree();
            game.PlayerRequestedPlaySuccesfully -= HandlePlayRequested;

        }
        game.PlayerRequestedPlaySuccesfully += HandlePlayRequested;


        // Runs when the card finishes resolving, which ends the second wait below. It detaches
        // itself after the first call.
        void HandlePlayResolved()
        {
            resolvedCard = true;
            game.PlayerPlayedCardSuccesfully -= HandlePlayResolved;
        }
        game.PlayerPlayedCardSuccesfully += HandlePlayResolved;


        while (!playedCard) yield return null;

        yield return textBox.Disappear(true);

        while (!resolvedCard) yield return null;

        game.EndTurnButton.Show();

        tutorCharacter.Play_Idle();

        TutorialRunner.CompleteCheckpoint(entry.Id);

    }
}
