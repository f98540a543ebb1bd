/*
 * Shows one tutorial text box in a time capsule event at the %TutorialBoxDefaultPoint anchor. It
 * waits for the Next button release, hides the box and then records the checkpoint.
 */
using Godot;
using System.Collections;

public class Checkpoint_TimeCapsule : TutorialCheckpoint
{
	public override IEnumerator RunCheckpoint(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry, TutorialRunner.TutorialParameters tutorialParameters)
	{
		var timeCapsule = (TimeCapsule)Event;
		Control defaultBoxPoint = timeCapsule.GetNode("%TutorialBoxDefaultPoint") as Control;
		TextBox textBox = TextBox.Create(entry.Dialogue1, entry.TexturePath, entry.GetVideoPath(), 
			defaultBoxPoint.GlobalPosition, 
			timeCapsule, 
			"res://Art/UI/TextBox.tscn"
		);
		yield return textBox.Appear();

		// Wait for textbox completion
		bool completed = false;
		// Polled each frame below; the coroutine resumes once the button is released.
		textBox.NextButton.ButtonUp += () => completed = true;
    	while (!completed) { yield return null; }
		
		yield return textBox.Disappear(true);
		
		TutorialRunner.CompleteCheckpoint(entry.Id);
	}
}
