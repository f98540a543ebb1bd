/*
 * Runs the tutorial step about the player's items. It shows a dialogue box built directly from the
 * entry with an explicit scene path, and frames the first item with a highlight. The tutor
 * character explains until the box's Next button is pressed. Then the highlight is freed, the box
 * disappears and the checkpoint is completed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Godot;

public class Checkpoint_CombatItem : TutorialCheckpoint
{
    public override IEnumerator RunCheckpoint(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry, TutorialRunner.TutorialParameters tutorialParameters)
    {
        Game game = (Game)Event;
        Control tbOrigin = game.GetNode("%TutorialBoxDefaultPoint") as Control;

        PackedScene highlightAsset = GD.Load<PackedScene>("res://Art/UI/TutorialHighlight.tscn");

        // LINQ First throws if the player holds no items, so this step needs at least one item.
        Item item = game.PlayerItems.AllItems.First();
        Vector2 itemSize = item.Size * item.Scale;
        // A 30-unit margin on every side: the frame is 60 larger in each dimension than the scaled
        // item.
        Vector2 highlightOffset = new Vector2(30, 30);

        // Parented to the default point itself rather than to the game node, unlike most of the
        // other combat steps.
        TextBox textBox = TextBox.Create(entry, position: tbOrigin.GlobalPosition, parent: tbOrigin, scenepath: "res://Art/UI/TextBox.tscn");
        textBox.SetNextButtonVisibility(true);

        yield return textBox.Appear();

        Control highlight = highlightAsset.Instantiate() as Control;
        game.AddChild(highlight);

        highlight.GlobalPosition = item.GlobalPosition - highlightOffset;
        highlight.Size = itemSize + highlightOffset * 2;

        Character tutorCharacter = game.GetCharacter(false);
        tutorCharacter.Play_Explain();

        bool completed = false;
        // Completion waits for Pressed, and the Next button is made visible above so it can be
        // clicked.
        textBox.NextButton.Pressed += () => completed = true;
        while (!completed) yield return null;

        highlight.Visible = false;
        highlight.QueueFree();

        yield return textBox.Disappear(true);

        tutorCharacter.Play_Idle();

        TutorialRunner.CompleteCheckpoint(entry.Id);

    }
}
