/*
 * Runs a card-editor tutorial step that can show a looping video box. When Dialogue2 is set, it
 * also shows a second text box stacked above the first at the same time. Both boxes appear and
 * disappear together through CoroutineRunner.WaitAll. Only the first box's next button or the
 * editor's EventCompleted ends the wait, through the shared completed flag. The checkpoint is
 * marked complete once the boxes are gone.
 */
using System.Collections;
using Godot;

public class Checkpoint_CraftVideo : TutorialCheckpoint
{
    public override IEnumerator RunCheckpoint(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry,
        TutorialRunner.TutorialParameters tutorialParameters)
    {
        bool completed = false;
        CardEditor cardEditor = (CardEditor)Event;
        bool videoTutorial = !string.IsNullOrEmpty(entry.VideoPath);
        Control defaultPoint = videoTutorial ?
            cardEditor.GetNode("%TutorialVideoBoxDefaultPoint") as Control
            : cardEditor.GetNode("%TutorialBoxDefaultPoint") as Control;
        TextBox textBox = TextBox.Create(entry.Dialogue1, "", entry.GetVideoPath(),
            defaultPoint.GlobalPosition, defaultPoint, "res://Art/UI/TextBox_CraftingTutorial.tscn");
        
        textBox.VideoContainer.Visible = videoTutorial;
        if (textBox.VideoContainer.Visible)
        {
            textBox.VideoPlayer.Loop = true;
            textBox.VideoPlayer.Play();
        }

        bool splitTutorial = !string.IsNullOrEmpty(entry.Dialogue2);
        TextBox textBox2 = null;
        if (splitTutorial)
        {
            textBox2 = TextBox.Create(entry.Dialogue2, entry.TexturePath, null,
                defaultPoint.GlobalPosition, defaultPoint, "res://Art/UI/TextBox_CraftingTutorial.tscn");
            // Places the second box directly above the first by its text panel height. For
            // example, with the first box at y 500 and a panel 120 tall, the second box sits at y
            // 380.
            textBox2.Position = textBox.Position - new Vector2(0f, textBox2.TextPanelContainer.Size.Y);
            // The second box's next button is hidden, so only the first box's button or the event
            // moves on.
            textBox2.SetNextButtonVisibility(false);
            yield return CoroutineRunner.WaitAll(new IEnumerator[]
            {
                textBox.Appear(),
                textBox2.Appear()
            });
        }
        else
        {
            yield return textBox.Appear();
        }

        completed = false;
        textBox.NextButton.ButtonUp += () => completed = true;
        System.Action onEventCompleted = null;
        // Removes itself after its first call and sets TutorialRunner.Running to false.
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

        // textBox2 is non-null exactly when splitTutorial was true, so this mirrors the branch
        // that made both boxes appear.
        if (textBox2 != null)
        {
            yield return CoroutineRunner.WaitAll(new IEnumerator[]
            {
                textBox2.Disappear(),
                textBox.Disappear()
            });
        }
        else
        {
            yield return textBox.Disappear();
        }
        
        TutorialRunner.CompleteCheckpoint(entry.Id);
    }
}
