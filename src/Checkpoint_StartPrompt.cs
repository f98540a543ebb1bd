using Godot;
using System.Collections;
using System.Linq;
using System.Text.Json;

/// <summary>
/// Asks whether to play the tutorial; the prompt checkpoint is saved either way, so it is shown
/// only once, and declining completes "Start" as playing it does.
/// </summary>
public class Checkpoint_StartPrompt : TutorialCheckpoint
{
	public override IEnumerator RunCheckpoint(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry, TutorialRunner.TutorialParameters tutorialParameters)
	{
		var startScene = tutorialParameters.StartScene;
		
		GameDb.Initialize();
		RunInfo.Initialize(initializeLoop: true);
		RunInfo.CoreLoopState.SectionStates.Clear();
		RunInfo.StickerBook.ClearAllStickers();
		ChooseStarterPack.RecordSelection("Tutorial");
		RunInfo.Coins = 5;

		// The cast gives null, and the next line throws, if the scene root is not a
		// PopupBox_SkipTutorial.
		var prompt = GD.Load<PackedScene>("res://Art/UI/PopupBox_SkipTutorial.tscn").Instantiate() as PopupBox_SkipTutorial;
		prompt.Text.Text = entry.Dialogue1;
		startScene.AddChild(prompt);
		prompt.GlobalPosition = (startScene.GetViewportRect().Size / 2) - (prompt.Size / 2);
		startScene.MainMenu.DarkenPanel.Visible = true;
		
		yield return prompt.Appear();
		bool selected = false;
		bool skipTutorial = false;
		// Accept means play the tutorial; Decline means skip it.
		prompt.Accept.Pressed += () => { selected = true; skipTutorial = false; };
		prompt.Decline.Pressed += () => { selected = true; skipTutorial = true; };
		while (!selected)
		{
			yield return null;
		}
		
		yield return prompt.Disappear();
		
		startScene.MainMenu.DarkenPanel.Visible = false;
		
		// Saved before branching so both answers stop the prompt from coming back.
		TutorialRunner.CompleteCheckpoint(entry.Id);
		if (skipTutorial) {
			TutorialRunner.Running = false;
			TutorialRunner.CompleteCheckpoint("Start");
			yield break;
		}
		
		TutorialRunner.ResetCombatCheckpoints();
		TutorialRunner.Running = true;

		// Started as its own coroutine so this checkpoint finishes now; when "Start" completes the
		// game returns to the main menu, as OnPlayTutorialPressed does.
		CoroutineRunner.Run(TutorialRunner.TryRun("Start", null, () => startScene.BackToMenu(false, true)));
	}
	
	private PackedScene LoadEvent(out EventsRepository.EventData evtData)
	{
		const string eventId = "Combat-Tutorial";
		
		var tutorialCombatPoolEntry = GameDb.CombatPoolRepository.GetCombatPool("Tutorial").GetUnlocked(null, null).First();
		{
			var info = tutorialCombatPoolEntry;
			
			RunInfo.CoreLoopState.SectionStates.Add(new CoreLoopSectionState
			{
				EventId = eventId,
				AdditionalStateInfoObject = JsonSerializer.Serialize(info),
				State = CoreLoopSectionState.EState.Incomplete
			});
		}
		
		evtData = GameDb.EventsRepository.GetEventData(eventId);
		PackedScene scene;
		if (!evtData.TryGetSceneOverride(out scene))
		{
			scene = GameDb.EventTypeRepository.GetScene(evtData.EventTypeId);
		}

		return scene;
	}
}
