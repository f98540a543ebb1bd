/*
 * Runs one tutorial step in the card editor as a coroutine. It shows a text box, then waits until
 * the player presses its next button or the editor raises EventCompleted, and hides the box. If
 * Dialogue2 is set, a second box follows and waits for its next button only. The checkpoint is
 * marked complete at the end. Each yield null hands control back until the next step, and the
 * loops poll the shared completed flag that the handlers set.
 */
using System.Collections;
using Godot;

public class Checkpoint_CraftDefault : TutorialCheckpoint
{
    public override IEnumerator RunCheckpoint(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry,
        TutorialRunner.TutorialParameters tutorialParameters)
    {
        bool completed = false;
        CardEditor cardEditor = (CardEditor)Event;
        // A non-empty VideoPath picks the anchor laid out for the video-sized box; otherwise the
        // plain anchor is used. The as cast gives null for a non-Control node, and the
        // GlobalPosition read below would then throw.
        Control defaultPoint = !string.IsNullOrEmpty(entry.VideoPath) ?
            cardEditor.GetNode("%TutorialVideoBoxDefaultPoint") as Control
            : cardEditor.GetNode("%TutorialBoxDefaultPoint") as Control;
        TextBox textBox = TextBox.Create(entry, defaultPoint.GlobalPosition, defaultPoint,
            "res://Art/UI/TextBox_CraftingTutorial.tscn");
        textBox.VideoContainer.Visible = !string.IsNullOrEmpty(entry.VideoPath);

        if (textBox.VideoContainer.Visible)
        {
            textBox.VideoPlayer.Loop = true;
            textBox.VideoPlayer.Play();
        }
        else
        {
            // Without a video the stream is cleared, and the player stays hidden with its
            // container.
            textBox.VideoPlayer.Stream = null;
        }
        
        yield return textBox.Appear();
        
        completed = false;
        textBox.NextButton.ButtonUp += () =>
        {
            completed = true;
        };
        // Declared as null first so the lambda can refer to itself and unsubscribe after its first
        // call; it also sets TutorialRunner.Running to false.
        System.Action onEventCompleted = null;
        onEventCompleted = () =>
        {
            completed = true;
            TutorialRunner.Running = false;
            cardEditor.EventCompleted -= onEventCompleted;
        };
        cardEditor.EventCompleted += onEventCompleted;

        while (!completed)
        {
            yield return null;
        }
        
        yield return textBox.Disappear();

        // The second box reuses the same anchor and scene and waits only on its own next button,
        // not on EventCompleted.
        if (!string.IsNullOrEmpty(entry.Dialogue2))
        {
            textBox = TextBox.Create(entry.Dialogue2, entry.TexturePath, "",
                defaultPoint.GlobalPosition, defaultPoint, "res://Art/UI/TextBox_CraftingTutorial.tscn");
            yield return textBox.Appear();
        
            // The reset is needed because the first wait left the flag true; without it the loop
            // below would exit at once.
            completed = false;
            textBox.NextButton.ButtonUp += () =>
            {
                completed = true;
            };

            while (!completed)
            {
                yield return null;
            }
        
            yield return textBox.Disappear();
        }
        
        // Completion is reported only after every box shown has disappeared.
        TutorialRunner.CompleteCheckpoint(entry.Id);
    }
}
