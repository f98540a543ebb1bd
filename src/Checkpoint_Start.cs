/*
 * Runs the opening tutorial as a coroutine inside the start scene: it resets the run, then plays a
 * story event, a tutorial combat and a closing story event, each added as a child node of the
 * start scene. Each stage covers the scene with OpenTransition before the swap, reveals the new
 * node with HideTransition, and polls each frame until the node's IView raises EventCompleted. The
 * first two stages record their checkpoints through TutorialRunner, so a resumed tutorial skips
 * them. The closing story always runs. RunInfo.CoreLoopState.SectionStates holds one entry for the
 * running stage and is cleared when that stage's node is removed.
 */
using Godot;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;

public class Checkpoint_Start : TutorialCheckpoint
{
	public override IEnumerator RunCheckpoint(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry, TutorialRunner.TutorialParameters tutorialParameters)
	{
		var startScene = tutorialParameters.StartScene;

		// The intro music starts only when the pre-combat story has not been seen yet.
		if (!TutorialRunner.HasCompletedCheckpoint(TutorialRunner.CHECKPOINT_STORY_TUTORIAL_BEFORE_COMBAT_IDENTIFIER))
		{
			MusicManager.PlayWithFadeOut(.4f, "Music_Intro");
		}
		
		yield return startScene.OpenTransition();

		// Resets the run to a fixed tutorial state: a fresh loop, no section states or stickers,
		// the "Tutorial" starter pack and 5 coins.
		RunInfo.Initialize(initializeLoop: true);
		RunInfo.CoreLoopState.SectionStates.Clear();
		RunInfo.StickerBook.ClearAllStickers();
		ChooseStarterPack.RecordSelection("Tutorial");
		RunInfo.Coins = 5;

		TutorialRunner.IsOnTutorialRun = true;

		if (!TutorialRunner.HasCompletedCheckpoint(TutorialRunner.CHECKPOINT_STORY_TUTORIAL_BEFORE_COMBAT_IDENTIFIER)) {
			//Story.Before Combat
			yield return RunStoryEvent("Story-TutorialBeforeCombat", startScene);
			
			TutorialRunner.CompleteCheckpoint(TutorialRunner.CHECKPOINT_STORY_TUTORIAL_BEFORE_COMBAT_IDENTIFIER);
		}

		if (!TutorialRunner.HasCompletedCheckpoint(TutorialRunner.CHECKPOINT_COMBAT_TUTORIAL_COMBAT_IDENTIFIER))
		{
			// Combat one
			TutorialRunner.ResetCombatCheckpoints();
			yield return RunCombat(startScene);
			
			TutorialRunner.CompleteCheckpoint(TutorialRunner.CHECKPOINT_COMBAT_TUTORIAL_COMBAT_IDENTIFIER);
		}
		
		// Passes clearScene false, so this story node and its section state entry stay in the
		// scene after it completes.
		yield return RunStoryEvent("Story-TutorialAfterCombat", startScene, false);
		
		// Records "Start" only after every stage has finished, so quitting partway leaves only the
		// step checkpoints saved.
		TutorialRunner.CompleteCheckpoint("Start");
		TutorialRunner.IsOnTutorialRun = false;
	}
	private IEnumerator RunStoryEvent(string eventId, StartScene startScene, bool clearScene = true)
	{
		// Sets the flag again because RunCombat's completion handler clears it before the closing
		// story runs.
		TutorialRunner.IsOnTutorialRun = true;
        // Track it in core loop state
        RunInfo.CoreLoopState.SectionStates.Add(new CoreLoopSectionState { 
			EventId = eventId,
			AdditionalStateInfoObject = string.Empty,
			State = CoreLoopSectionState.EState.Incomplete,
			DontShowScheduleAfter = true,
		});
        
        // Create event node
        var eventData = GameDb.EventsRepository.GetEventData(eventId);
        // A scene override on the event data takes precedence; otherwise the scene registered for
        // the event type is used.
        if (!eventData.TryGetSceneOverride(out PackedScene scene)) {
            scene = GameDb.EventTypeRepository.GetScene(eventData.EventTypeId);
        }
		// The stopwatch only times instantiate, add and initialize for the log lines below.
		Stopwatch cSW = Stopwatch.StartNew();
        var eventNode = scene.Instantiate<Story>();
        GD.Print($"It took {cSW.ElapsedMilliseconds} to instantiate '{"Story"}' scene");
        cSW.Restart();
		// Loaded event, now to add it.
        startScene.AddChild(eventNode);
        GD.Print($"It took {cSW.ElapsedMilliseconds} to add '{"Story"}' scene to scene hierarchy");
        // InitializeEvent runs after AddChild, so the node is already in the tree when it
        // initializes.
        if (eventNode is IEvent event1) {
            cSW.Restart();
            event1.InitializeEvent(eventData.PoolId, eventData.Parameters);
            GD.Print($"It took {cSW.ElapsedMilliseconds} in total to initialize '{"Game"}' scene");
        }
		bool advance = false;
		var view = eventNode as IView;
		if (view != null) {
			view.EventCompleted += Handle_View_EventCompleted;
		}
		// The handler unsubscribes itself, so a repeated EventCompleted has no further effect.
		// Only this handler sets advance.
		void Handle_View_EventCompleted() {
			view.EventCompleted -= Handle_View_EventCompleted;
			advance = true;
		} 
		
		yield return startScene.HideTransition();
		DevConsole.SetContext(eventNode);
		
		// The coroutine polls once per frame until the view reports completion.
		while (!advance) { yield return null; }
		
		DevConsole.SetContext(startScene);
		
		// When true, the covering transition plays first so the node is removed while hidden. The
		// section states are then emptied for the next stage.
		if (clearScene)
		{
			yield return startScene.OpenTransition();
			StartScene.Instance.RemoveChild(eventNode);
			eventNode.QueueFree();
			RunInfo.CoreLoopState.SectionStates.Clear();
		}
	}
	private IEnumerator RunCombat(StartScene startScene)
	{
		const string eventId = "Combat-Tutorial";
		bool advance = false;

		TutorialRunner.IsOnTutorialRun = true;
		
		// Takes the first unlocked entry of the "Tutorial" combat pool. First throws if nothing is
		// unlocked. The entry is stored as JSON in the section state.
		var tutorialCombatPoolEntry = GameDb.CombatPoolRepository.GetCombatPool("Tutorial").GetUnlocked(null, null).First();
		{
			var info = tutorialCombatPoolEntry;
			
			RunInfo.CoreLoopState.SectionStates.Add(new CoreLoopSectionState
			{
				EventId = eventId,
				AdditionalStateInfoObject = JsonSerializer.Serialize(info),
				State = CoreLoopSectionState.EState.Incomplete,
				DontShowScheduleAfter = true,
			});
		}
		
		// Create event node
		EventsRepository.EventData eventData = GameDb.EventsRepository.GetEventData(eventId);
		PackedScene scene;
		if (!eventData.TryGetSceneOverride(out scene))
		{
			scene = GameDb.EventTypeRepository.GetScene(eventData.EventTypeId);
		}
		Stopwatch cSW = Stopwatch.StartNew();
        var eventNode = scene.Instantiate<Game>();
        GD.Print($"It took {cSW.ElapsedMilliseconds} to instantiate '{"Game"}' scene");
        cSW.Restart();
		// Loaded event, now to add it.
        startScene.AddChild(eventNode);
        GD.Print($"It took {cSW.ElapsedMilliseconds} to add '{"Game"}' scene to scene hierarchy");
        if (eventNode is IEvent event1) {
            cSW.Restart();
            event1.InitializeEvent(eventData.PoolId, eventData.Parameters);
            GD.Print($"It took {cSW.ElapsedMilliseconds} in total to initialize '{"Game"}' scene");
        }

		// Limits the tutorial opponent to one card per turn.
		eventNode.OpponentMaxAmountCardPerTurn = 1;
		
		var view = eventNode as IView;
		if (view != null) {
			view.EventCompleted += Handle_View_EventCompleted;
		}
		void Handle_View_EventCompleted() {
			view.EventCompleted -= Handle_View_EventCompleted;
			// Clears the tutorial-run flag as soon as the combat completes, before the transitions
			// and cleanup below.
			TutorialRunner.IsOnTutorialRun = false;

			advance = true;
		} 
		
		yield return startScene.HideTransition();
		DevConsole.SetContext(eventNode);
		
		while (!advance) { yield return null; }
		
		yield return startScene.OpenTransition();
		DevConsole.SetContext(startScene);
		StartScene.Instance.RemoveChild(eventNode);
		eventNode.QueueFree();
		RunInfo.CoreLoopState.SectionStates.Clear();
	}
}
