/*
 * Shows one tutorial text box in a sticker upgrade event, anchored at the %TutorialBoxDefaultPoint
 * node. It waits for the player to release the box's Next button, hides the box and then records
 * the checkpoint.
 */
using Godot;
using System.Collections;

public class Checkpoint_StickerUpgrade : TutorialCheckpoint
{
	public override IEnumerator RunCheckpoint(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry, TutorialRunner.TutorialParameters tutorialParameters)
	{
		// The cast throws if the checkpoint was started with any other event type.
		var stickerUpgrade = (StickerUpgrade)Event;
		Control defaultBoxPoint = stickerUpgrade.GetNode("%TutorialBoxDefaultPoint") as Control;
		TextBox textBox = TextBox.Create(entry.Dialogue1, entry.TexturePath, entry.GetVideoPath(), 
			defaultBoxPoint.GlobalPosition, 
			stickerUpgrade, 
			"res://Art/UI/TextBox.tscn"
		);
		yield return textBox.Appear();
		
		// Wait for textbox completion
		bool completed = false;
		// Uses ButtonUp, so completion registers when the button is released.
		textBox.NextButton.ButtonUp += () => completed = true;
    	while (!completed) { yield return null; }
		
		yield return textBox.Disappear(true);

		TutorialRunner.CompleteCheckpoint(entry.Id);
	}
}
