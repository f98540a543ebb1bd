/*
 * Runs the tutorial step that points at the first global counter. It shows one dialogue box with
 * its Next button visible and frames the counter with a highlight. The tutor character explains
 * until Next is pressed. Then the highlight is freed, the box disappears and the checkpoint is
 * completed. The card-play-phase message override is held for the duration of the step.
 */
using System.Collections;
using System.Collections.Generic;
using Godot;
public class Checkpoint_CombatCounter : TutorialCheckpoint
{
    public override IEnumerator RunCheckpoint(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry, TutorialRunner.TutorialParameters tutorialParameters)
    {

        Game game = (Game)Event;
        TutorialRunner.CardPlayPhaseMessageOverride = Utu.Tr("MESSAGECARD_NOTYET");
        Control tbOrigin = game.GetNode("%TutorialBoxDefaultPoint") as Control;
        PackedScene highlightAsset = GD.Load<PackedScene>("res://Art/UI/TutorialHighlight.tscn");

        // Uses whichever counter comes first for the Global area flag. Any other global counters
        // are not pointed at.
        Counter counter = game.GetCounters(Counter.AreaFlags.Global)[0];
        Vector2 counterSize = counter.Size*counter.Scale;
        Vector2 highlightOffset = new Vector2(30, 30);

        TextBox textBox = TextBox.Create(entry.Dialogue1,entry.TexturePath,entry.GetVideoPath(),
            position: tbOrigin.GlobalPosition,
            parent: game);
        textBox.SetNextButtonVisibility(true);

        yield return textBox.Appear();

        Control highlight = highlightAsset.Instantiate() as Control;
        game.AddChild(highlight);

        highlight.GlobalPosition = counter.GlobalPosition - highlightOffset;
        // Unlike the other highlights, this size is fixed. The frame starts 30 units above and
        // left of the counter and spans 160×160, whatever the counter's measured size.
        highlight.Size = new Vector2(160,160);

        Character tutorCharacter = game.GetCharacter(false);
        tutorCharacter.Play_Explain();

        bool completed = false;
        // This step finishes on the button's Pressed signal, not ButtonUp.
        textBox.NextButton.Pressed += () => completed = true;
        while (!completed) yield return null;

        highlight.Visible = false;
        highlight.QueueFree();

        yield return textBox.Disappear(true);

        tutorCharacter.Play_Idle();

        TutorialRunner.CompleteCheckpoint(entry.Id);
        TutorialRunner.CardPlayPhaseMessageOverride = "";

    }
}
