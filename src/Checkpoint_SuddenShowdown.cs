/*
 * Shows one tutorial text box during a Game event, spoken by the opponent with its name and
 * portrait. The opponent character plays its explain animation while the box is open and returns
 * to idle once the Next button is released. The checkpoint is then recorded.
 */
using Godot;
using System.Collections;

public class Checkpoint_SuddenShowdown : TutorialCheckpoint
{
	public override IEnumerator RunCheckpoint(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry, TutorialRunner.TutorialParameters tutorialParameters)
	{
		var game = (Game)Event;
		Control defaultBoxPoint = game.GetNode("%TutorialBoxDefaultPoint") as Control;
		// The portrait path is built from the opponent's base character id, parsed from its
		// character path.
		string iconPortraitPath = "res://Art/Textures/Icons/TextBox_Icon_" + game.Opponent.ParseBaseCharacterIdFromCharacterPath() + "_Texture.png";
		
		TextBox textBox = TextBox.Create(entry.Dialogue1, entry.TexturePath, entry.GetVideoPath(), 
			game.Opponent.Name, 
			iconPortraitPath,
			defaultBoxPoint.GlobalPosition, 
			game, 
			"res://Art/UI/TextBox.tscn"
		);
		yield return textBox.Appear();

		var tutorCharacter = game.GetCharacter(isPlayer: false);
		// The explain animation starts only after the box has finished appearing.
		tutorCharacter.Play_Explain();
		
		// Wait for textbox completion
		bool completed = false;
		textBox.NextButton.ButtonUp += () => completed = true;
    	while (!completed) { yield return null; }
		
		yield return textBox.Disappear(true);

		tutorCharacter.Play_Idle();

		TutorialRunner.CompleteCheckpoint(entry.Id);
	}
}
