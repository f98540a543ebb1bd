/*
 * Runs the game from the main menu through a whole run. On entering the tree it preloads scenes
 * and data, and in _Ready it wires the menu buttons. After that it chains event scenes one after
 * another as coroutines. OpenScene adds a scene, and when that scene raises EventCompleted it
 * marks the active core-loop section complete, saves and runs an exit coroutine, which often calls
 * StartNextEvent to choose and open the next scene. A wipe transition, tracked by
 * _transitionIsOpen, covers each swap, and actions pushed onto _onceTransitionHidesScreen run once
 * the wipe covers the screen. SaveGame writes a version line and then one JSON line per saveable
 * node plus one run-info line, and LoadGame rebuilds the nodes and RunInfo from those lines.
 */
using Godot;
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using FileAccess = Godot.FileAccess;

public partial class StartScene : Control, ISave
{
	/// <summary>
	/// When true, _Ready empties the sticker book before _stickerBookNodeData is captured, so the
	/// snapshot that RecoverObjects reapplies holds an empty book.
	/// </summary>
	[Export] public bool ClearStickerBook = true;
	[Export] private Welcome _welcome;
	[Export] private ThanksForPlaying _thanksForPlaying;
	[Export] public Texture2D CursorTexture;
	[Export] public Vector2 CursorHotspot;
	/// <summary>
	/// Deletes both the run save and the tutorial progress file on each _Ready, before
	/// TutorialRunner.LoadProgress reads progress.
	/// </summary>
	[Export] public bool DeleteExistingSave;
	[Export] public bool ResetTutorialProgress;
	/// <summary>
	/// Applied after TutorialRunner.LoadProgress, marking each checkpoint in the repository as
	/// completed on top of the loaded progress.
	/// </summary>
	[Export] public bool CompleteAllTutorialCheckpoints;

	#region Nodes
	[Export] public MainMenu MainMenu;
	[Export] public StickerBook StickerBook;
	[Export] public Control PlayerCardsContainer;
	[Export] MusicController _musicController;
	[Export] TransitionWipeScreen _transitionWipeScreen;
	#endregion

	#region Achievements
	[Export] public bool TestAchievementsWithoutSteam;
	[Export] public string[] TestCompletedAchievements;
	[Export] public string[] TestPendingRewardAchievements;
	#endregion

	/// <summary>
	/// Captured once in _Ready and handed back to the sticker book by RecoverObjects after each
	/// scene that recovers objects.
	/// </summary>
	NodeData _stickerBookNodeData;
	/// <summary>
	/// Non-null while a pause menu instance exists. Each handler that closes the menu also sets
	/// this back to null, and OpenTransition waits for null before it starts the wipe.
	/// </summary>
	PauseMenu _pauseMenu;
	/// <summary>
	/// Built on the first Credits press and afterwards only shown or hidden, so later presses reuse
	/// the same instance.
	/// </summary>
	Credits _creditsMenu;
	/// <summary>
	/// SaveGame writes this as the first line. SaveExists and LoadGame compare the file's first
	/// line with it, and on any mismatch the save is treated as incompatible and deleted.
	/// </summary>
	string _saveFileVersion = "290926-EA";
	/// <summary>
	/// True from the moment OpenTransition starts the in-animation until HideTransition's
	/// out-animation ends. While it is true, UpdateButtons and TogglePauseMenu return at once.
	/// </summary>
	bool _transitionIsOpen;

	/// <summary>
	/// LIFO queue of work that needs the wipe to cover the screen, so the most recently pushed
	/// action runs first. ProcessPostTransitionStack drains it after the in-animation, and again at
	/// the end of each OpenScene exit step.
	/// </summary>
	Stack<Action> _onceTransitionHidesScreen;

	public static StartScene Instance { get; private set; }
	public static string SaveGameDirectoryPath => ProjectSettings.GlobalizePath("user://SaveData-EA/" + SteamManager.GetSteamAccountId());
	private static string SaveGameFilePath => Path.Combine(SaveGameDirectoryPath, "savegame.save");
	private static string UnlocksFilePath => Path.Combine(SaveGameDirectoryPath, "unlocks.save");
	/// <summary>
	/// Static, so the ??= assignments in Preload load each scene only once per process, even when
	/// _EnterTree runs again.
	/// </summary>
	static PackedScene _winScreen;
	static PackedScene _loseScreen;
	static PackedScene _scheduleTransitionScreen;
	static PackedScene _scheduleSelectionScreen;
	static PackedScene _pauseMenuScene;
	static PackedScene _creditsScene;
	static PackedScene _unlockScreen;
	static PackedScene _feedbackScene;
	static PackedScene _earlyAccessScene;
	bool _showThanksForPlaying = false;

	/// <summary>
	/// Turns off both physics servers and loads each packed scene only while its field is still
	/// null. It then initializes GameDb and has its repositories preload scenes and textures. Last,
	/// it starts the settings initialization coroutine without waiting for it to finish.
	/// </summary>
	public static void Preload()
	{
		PhysicsServer2D.SetActive(false);
		PhysicsServer3D.SetActive(false);
		// CacheMode.Reuse hands back the already cached resource when the path was loaded before.
		_winScreen ??= ResourceLoader.Load<PackedScene>("res://Core/RunEndScreen/RunWinScreen.tscn", cacheMode: ResourceLoader.CacheMode.Reuse);
		_loseScreen ??= ResourceLoader.Load<PackedScene>("res://Core/RunEndScreen/RunLoseScreen.tscn", cacheMode: ResourceLoader.CacheMode.Reuse);
		_scheduleTransitionScreen ??= GD.Load<PackedScene>("res://Core/TransitionScreen/ScheduleTransition.tscn");
		_scheduleSelectionScreen ??= GD.Load<PackedScene>("res://Core/ScheduleSelection/ScheduleSelection.tscn");
		_pauseMenuScene ??= GD.Load<PackedScene>("res://Core/PauseMenu/PauseMenu.tscn");
		_creditsScene ??= GD.Load<PackedScene>("res://Core/Credits/Credits.tscn");
		_unlockScreen ??= GD.Load<PackedScene>("res://Core/UnlockRewardScreen/UnlockRewardScreen.tscn");
		_feedbackScene ??= GD.Load<PackedScene>("res://Art/UI/PopupBox_OpenFeedbackForm.tscn");
		_earlyAccessScene ??= GD.Load<PackedScene>("res://Core/EarlyAccessFeatures/EarlyAccessFeatures.tscn");
		// Cache this scene because we only want to be loading data definitions and already
		// loaded scenes in this method. Loading scenes is so that loading times only occur on the 
		// loading screen and not randomly during an event.
		Card.CachedStickerScene ??= GD.Load<PackedScene>("res://Core/Sticker/Sticker.tscn");

		// These are initialized here because no other loading must occurr after this so no need to walk
		// trees later
		GameDb.Initialize();
		GameDb.EventTypeRepository.PreloadScenes();
		GameDb.CardBaseRepository.PreloadScenes();
		GameDb.StickerRepository.PreloadTextures();
		GameDb.ItemsRepository.PreloadTextures();
		GameDb.BoosterPackRepository.PreloadScenes();

		// These should be able to run at the same time.
		CoroutineRunner.Run(Initialize());
	}

	// The data is read before any child's _Ready, which already uses it.
	public override void _EnterTree() => Preload();

	/// <summary>
	/// Everything past the editor check runs only in the running game. The order matters: progress
	/// files are loaded before the checkpoint override and before UpdateButtons, and both of those
	/// read checkpoints and the save.
	/// </summary>
	public override void _Ready()
	{
		if (Engine.IsEditorHint())
		{
			return;
		}

		Instance = this;
		// Always keeps this node processing, and receiving _Input, even while the tree is paused,
		// so Escape can still toggle the pause menu.
		ProcessMode = ProcessModeEnum.Always;
		PlayerCardsContainer.Visible = false;
		Achievements.Initialize();
		GameDb.StickerRepository.Load();
		_onceTransitionHidesScreen = new Stack<Action>();

		Input.SetCustomMouseCursor(CursorTexture, Input.CursorShape.Arrow, CursorHotspot);
		// Turns RunInfo's static events into notifications propagated from the root, so any node
		// in the tree can react in its own _Notification.
		RunInfo.CoinsChanged += () => GetTree().Root.PropagateNotification(UtuNotifications.CoinsChanged);
		RunInfo.MotivationChanged += () => GetTree().Root.PropagateNotification(UtuNotifications.MotivationChanged);
		RunInfo.StickerBook = StickerBook;

		if (ClearStickerBook)
		{
			RunInfo.StickerBook.ClearAllStickers();
		}

		if (DeleteExistingSave)
		{
			File.Delete(SaveGameFilePath);
			File.Delete(TutorialRunner.SaveGameFilePath);
		}

		if (ResetTutorialProgress)
		{
			File.Delete(TutorialRunner.SaveGameFilePath);
		}

		// Set before CreateNodeData, so the snapshot that RecoverObjects reapplies is taken with
		// the book at this position.
		RunInfo.StickerBook.Position = new Vector2(-1234567, -1234567);
		_stickerBookNodeData = RunInfo.StickerBook.CreateNodeData();

		#region Load Data.

		RunInfo.RNG.Randomize();	// Just using default seed will lead to DevConsole seeds that aren't too useful
		DialogueRunner.Initialise();
		TutorialRunner.LoadProgress();
		CompletionSaveData.LoadProgress();

		if (CompleteAllTutorialCheckpoints)
		{
			foreach (var checkpoint in GameDb.TutorialCheckpointRepository.AllCheckpoints())
			{
				TutorialRunner.CompleteCheckpoint(checkpoint.Id);
			}
		}
		#endregion

		// The dev console targets this scene until OpenScene points it at an opened scene. That
		// scene's completion points it back here.
		DevConsole.SetContext(this);

		MainMenu.Visible = true;
		MainMenu.Tutorial.Pressed += OnPlayTutorialPressed;
		// NewGame and Continue are coroutines, so their handlers start them on CoroutineRunner
		// instead of calling them directly.
		MainMenu.NewGame.Pressed += () => CoroutineRunner.Run(OnNewGamePressed());
		MainMenu.Continue.Pressed += () => CoroutineRunner.Run(OnContinuePressed());
		MainMenu.Settings.Pressed += OnSettingsPressed;
		MainMenu.Feedback.Pressed += OnFeedbackPressed;
		MainMenu.EarlyAccess.Pressed += OnEarlyAccesPressed;
		MainMenu.Credits.Pressed += OnCreditsPressed;
		MainMenu.Exit.Pressed += OnExitPressed;
		MainMenu.Collections.Pressed += OnCollectionsPressed;
		// With AutoAcceptQuit off, closing the window no longer quits by itself. _Notification
		// handles NotificationWMCloseRequest and calls Quit.
		GetTree().AutoAcceptQuit = false;

		MusicManager.SetController(_musicController);
		MusicManager.PlayMusic("Music_MainMenu");

		UpdateButtons();

		TutorialRunner.SetTutorialParameters(new TutorialRunner.TutorialParameters()
		{
			StartScene = this
		});

		// Until a language has been chosen once, its popup comes first and the start goes on when
		// it completes.
		if (!GameSettings.Instance.LanguageSelected)
		{
			var languageSelection = GD.Load<PackedScene>("res://Art/UI/PopupBox_LanguageSelection.tscn").Instantiate<PopupBox_LanguageSelection>();
			MainMenu.DarkenPanel.Visible = true;
			languageSelection.Completed += () =>
			{
				MainMenu.DarkenPanel.Visible = false;
				languageSelection.QueueFree();
				ShowStart();
			};
			AddChild(languageSelection);
			// Centres the popup in the viewport. For example, a 1920x1080 viewport and a 600x400
			// popup give a position of (660, 340).
			languageSelection.GlobalPosition = GetViewportRect().Size / 2 - languageSelection.Size / 2;
		}
		else
		{
			ShowStart();
		}

		// Runs the welcome flow until the Start-Prompt checkpoint has been completed. After that
		// it shows pending unlocks instead, and ShowUnlocks does nothing when a save exists or
		// nothing is pending.
		void ShowStart()
		{
			if (!TutorialRunner.HasCompletedCheckpoint("Start-Prompt"))
			{
				CoroutineRunner.Run(FirstOpen());
			}
			else
			{
				ShowUnlocks();
			}
		}
	}

	private void OnCollectionsPressed()
	{
		CoroutineRunner.Run(OpenCollections());
	}

	/// <summary>
	/// Opens the collections screen with no-op initialize and exit steps. progressStates, saveGame
	/// and recoverObjects are all false, so browsing neither needs nor marks a section, writes no
	/// save, and leaves cards and the sticker book where they are. On completion, the removal
	/// action is drained right after the empty exit.
	/// </summary>
	private IEnumerator OpenCollections()
	{
		var scene = GD.Load<PackedScene>("res://Core/Collections/Collections.tscn");
		yield return OpenScene<Collections>(scene, _ => NoInitialize(), _ => NoExit(), progressStates: false, saveGame: false, recoverObjects: false);

		static IEnumerator NoInitialize()
		{
			yield break;
		}

		static IEnumerator NoExit()
		{
			yield break;
		}
	}

	/// <summary>
	/// Shows the welcome panel and polls one frame at a time until its LetsGo handler sets pressed.
	/// It then runs the Start-Prompt tutorial and completes that checkpoint, so later launches go
	/// to ShowUnlocks.
	/// </summary>
	IEnumerator FirstOpen()
	{
		bool pressed = false;


		_welcome.LetsGo.Pressed += () =>
		{
			pressed = true;
			_welcome.Visible = false;
		};
		_welcome.Visible = true;
		yield return _welcome.Appear();

		while (!pressed)
		{
			yield return null;
		}

		TutorialRunner.Running = true;
		yield return TutorialRunner.TryRun("Start-Prompt", null);
		TutorialRunner.CompleteCheckpoint("Start-Prompt");
	}


	/// <summary>
	/// Does nothing while the transition is open. The Tutorial entry appears only after the Start
	/// checkpoint. A valid save switches New Game to the new-run text and shows Continue.
	/// SaveExists can delete an incompatible save here as a side effect.
	/// </summary>
	void UpdateButtons()
	{
		if (_transitionIsOpen)
		{
			return;
		}
		// Visibility is set on the ancestor four levels above the button, so the button's whole
		// surrounding control is hidden along with it.
		MainMenu.Tutorial.GetParent<Control>().GetParent<Control>().GetParent<Control>().GetParent<Control>().Visible = TutorialRunner.HasCompletedCheckpoint("Start");

		if (!SaveExists())
		{
			MainMenu.NewGame.Button.Text = Utu.Tr("MAINMENU_BUTTON_PLAY");
			MainMenu.Continue.GetParent<Control>().GetParent<Control>().GetParent<Control>().GetParent<Control>().Visible = false;
		}
		else
		{
			MainMenu.NewGame.Button.Text = Utu.Tr("MAINMENU_BUTTON_NEWRUN");
			MainMenu.Continue.GetParent<Control>().GetParent<Control>().GetParent<Control>().GetParent<Control>().Visible = true;
		}
	}

	static IEnumerator Initialize()
	{
		yield return GameSettings.Initialize();
	}

	/// <summary>
	/// Back only hides the credits, so the instance stays a child and is shown again on the next
	/// press.
	/// </summary>
	void OnCreditsPressed()
	{
		if (_creditsMenu == null)
		{
			_creditsMenu = _creditsScene.Instantiate<Credits>();
			_creditsMenu.Back += () => _creditsMenu.Visible = false;
			AddChild(_creditsMenu);
		}
		_creditsMenu.Visible = true;
	}

	/// <summary>
	/// TogglePauseMenu opens a menu, closes one that is already open, or does nothing while a
	/// transition is open. The settings hookup runs only when a menu exists afterwards, and then
	/// closes the menu once settings complete.
	/// </summary>
	void OnSettingsPressed()
	{
		TogglePauseMenu();
		if (_pauseMenu == null)
		{
			return;
		}
		_pauseMenu.SettingsMenu.EventCompleted += () =>
		{
			_pauseMenu?.Close();
			_pauseMenu = null;
		};
		_pauseMenu.ShowSettingsMenu(true);
	}

	/// <summary>
	/// Escape toggles the pause menu only while some event scene is a child. On the bare main menu,
	/// Escape is ignored here.
	/// </summary>
	public override void _Input(InputEvent @event)
	{
		if (Engine.IsEditorHint())
		{
			return;
		}

		if (IsAnyEventRunning())
		{
			if (@event is InputEventKey { Pressed: true, Keycode: Key.Escape })
			{
				TogglePauseMenu();
			}
		}
	}

	/// <summary>
	/// Rebuilds the path list on each call and compares it with each child's SceneFilePath. A node
	/// instantiated from a PackedScene carries the path of the .tscn it came from.
	/// </summary>
	bool IsAnyEventRunning()
	{
		var eventScenes = GetAllEventScenePaths();
		return GetChildren().Any(child => eventScenes.Contains(child.SceneFilePath));
	}

	/// <summary>
	/// Merges event-type scenes, per-event overrides and four fixed scenes. Duplicates do no harm
	/// because callers only use Contains.
	/// </summary>
	static List<string> GetAllEventScenePaths()
	{
		var globalEventScenes = GameDb.EventTypeRepository.AllEventScenes.ToList();
		var otherEventScenes = GameDb.EventsRepository.GetAllSceneOverrides();
		globalEventScenes.AddRange(otherEventScenes);
		// some things aren't a part of any event type they just implement IEvent like win and loss screens
		globalEventScenes.Add("res://Core/TransitionScreen/ScheduleTransition.tscn");
		globalEventScenes.Add("res://Core/ScheduleSelection/ScheduleSelection.tscn");
		globalEventScenes.Add("res://Core/RunEndScreen/RunWinScreen.tscn");
		globalEventScenes.Add("res://Core/RunEndScreen/RunLoseScreen.tscn");
		return globalEventScenes;
	}

	/// <summary>
	/// Recovers objects first, so player cards parented inside an event scene are moved back into
	/// PlayerCardsContainer before that scene is freed. Children are walked from the last index
	/// down, so removing one does not shift indices still to be visited. For example, with [A
	/// event, B, C event], it removes C, keeps B, then removes A.
	/// </summary>
	public void CloseAllEventScenes()
	{
		RecoverObjects();
		var globalEventScenes = GetAllEventScenePaths();
		for (var i = GetChildCount() - 1; i >= 0; i--)
		{
			var child = GetChild(i);
			if (globalEventScenes.Contains(child.SceneFilePath))
			{
				RemoveChild(child);
				child.QueueFree();
			}
		}

		CoroutineRunner.Clear();
	}

	/// <summary>
	/// Returns at once while a transition is open. Otherwise it either creates and wires a new
	/// pause menu or closes the open one. Continue and SettingsApplied close it. Forfeit shows a
	/// confirmation whose yes closes the menu and runs OnForfeit and whose no hides the popup.
	/// </summary>
	public void TogglePauseMenu()
	{
		if (_transitionIsOpen)
		{
			return;
		}
		if (_pauseMenu == null)
		{
			_pauseMenu = _pauseMenuScene.Instantiate<PauseMenu>();
			_pauseMenu.Continue.Pressed += () =>
			{
				_pauseMenu.Close();
				_pauseMenu = null;
			};
			_pauseMenu.ForfeitPopup.ConfirmationResult += (forfeit) =>
			{
				if (forfeit)
				{
					_pauseMenu.Close();
					_pauseMenu = null;
					CoroutineRunner.Run(OnForfeit());
				}
				else
				{
					_pauseMenu.ForfeitPopup.Visible = false;
				}
			};
			_pauseMenu.Forfeit.Pressed += () =>
			{
				_pauseMenu.ForfeitPopup.Visible = true;
			};
			_pauseMenu.SettingsMenu.SettingsApplied += () =>
			{
				_pauseMenu?.Close();
				_pauseMenu = null;
			};
			_pauseMenu.MainMenu.Pressed += () =>
			{
				_pauseMenu?.Close();
				_pauseMenu = null;
				// Passing false, false keeps the save file and motivation, so Continue can resume
				// the run later.
				BackToMenu(false, false);
			};
			AddChild(_pauseMenu);
		}
		else
		{
			_pauseMenu.Close();
			_pauseMenu = null;
		}
	}
	/// <summary>
	/// With deleteSave, Motivation is zeroed before the scenes close, and the save is deleted with
	/// RunInfo reset. ShowUnlocks only acts when no save remains, so after a kept save it returns
	/// null.
	/// </summary>
	public void BackToMenu(bool deleteSave = true, bool showUnlocks = true)
	{
		if (deleteSave)
		{
			RunInfo.Motivation = 0;
		}

		CloseAllEventScenes();

		MainMenu.Visible = true;
		GetTree().Root.PropagateNotification(UtuNotifications.EnteringMainMenu);
		MusicManager.PlayMusic("Music_MainMenu");
		TutorialRunner.IsOnTutorialRun = false;
		TutorialRunner.Running = false;
		if (deleteSave)
		{
			DeleteSave();
		}
		UpdateButtons();

		if (showUnlocks)
		{
			ShowUnlocks();
		}
	}

	/// <summary>
	/// On a tutorial run it returns to the menu and keeps the save. Otherwise it zeroes Motivation
	/// and closes all event scenes before StartNextEvent. If the run then counts as completed,
	/// StartNextEvent picks the lose screen, because it requires Motivation &gt; 0 for a win.
	/// </summary>
	private IEnumerator OnForfeit()
	{
		TutorialRunner.Running = false;
		if (TutorialRunner.IsOnTutorialRun)
		{
			BackToMenu(deleteSave: false, showUnlocks: true);
			yield break;
		}else
		{
			RunInfo.Motivation = 0;
		}
		CloseAllEventScenes();
		yield return StartNextEvent();
		UpdateButtons();
	}

	/// <summary>
	/// Waits until any pause menu is closed, then marks the transition open and plays the wipe's
	/// in-animation on top. Only once the screen is covered does it hide the main menu and drain
	/// the queued actions.
	/// </summary>
	public IEnumerator OpenTransition()
	{
		while (_pauseMenu != null)
		{
			yield return null;
		}

		_transitionIsOpen = true;
		_transitionWipeScreen.MoveToFront();
		yield return _transitionWipeScreen.PlayInAnimation();
		MainMenu.Visible = false;
		ProcessPostTransitionStack();
	}

	/// <summary>
	/// TryPop stops once the stack is empty, and null entries are skipped. Actions pushed while
	/// draining are picked up by the same loop.
	/// </summary>
	void ProcessPostTransitionStack()
	{
		while (_onceTransitionHidesScreen.TryPop(out var action))
		{
			action?.Invoke();
		}
	}

	public IEnumerator HideTransition()
	{
		_transitionWipeScreen.MoveToFront();
		yield return _transitionWipeScreen.PlayOutAnimation();
		_transitionIsOpen = false;
	}

	/// <summary>
	/// Decides what comes next. A completed run opens the win or lose screen without marking a
	/// section or saving, and its exit deletes the save. Otherwise an active section is required,
	/// and it throws without one. The section then leads to schedule selection, a combat reward, or
	/// an ordinary event.
	/// </summary>
	IEnumerator StartNextEvent()
	{
		if (RunInfo.IsRunCompleted())
		{
			var winLoseScreen = RunInfo.Motivation > 0 ? _winScreen : _loseScreen;
			MusicManager.PlayMusic("Music_MainMenu");
			yield return OpenScene<Control>(winLoseScreen, null, ReturnToMenu, progressStates: false, saveGame: false);
			yield break;
		}

		if (!RunInfo.CoreLoopState.TryGetActiveSectionState(out var eventState))
		{
			throw new Exception("Failed to acquire active section state. Failed to start next event.");
		}

		// The schedule selection sets Day outright, while the ordinary-event branch below only
		// ever raises it.
		if (eventState.EventId == EventTypes.ScheduleSelection)
		{
			RunInfo.Day = eventState.Day;
			yield return ScheduleSelection();
		}
		else if (eventState.EventId == "_CombatReward")
		{
			// A _CombatReward section reads the combat pool entry serialized as JSON on the
			// previous section. An empty OpponentId is treated as a failed read.
			if (!RunInfo.CoreLoopState.TryGetPreviousSectionState(out var combatData))
			{
				throw new Exception("Failed to acquire combat data");
			}

			var combatPoolEntry =
				JsonSerializer.Deserialize<CombatPoolRepository.CombatPoolEntry>(combatData.AdditionalStateInfoObject);

			if (string.IsNullOrEmpty(combatPoolEntry.OpponentId))
			{
				throw new Exception("Failed to deserialize combat data");
			}

			yield return RunRewardScreen(combatPoolEntry);
		}
		else
		{
			// Day only moves forward. For example, with Day 3 and a section for day 2, Day stays
			// 3.
			if (RunInfo.Day < eventState.Day)
			{
				RunInfo.Day = eventState.Day;
			}

			var evt = GameDb.EventsRepository.GetEventData(eventState.EventId);
			if (evt.EventTypeId != EventTypes.Combat && evt.EventTypeId != EventTypes.ChooseStarterPack)
			{
				MusicManager.PlayMusic("Music_OutOfCombat");
			}

			// True when every incomplete section of that day has DontShowScheduleAfter. All
			// returns true on an empty sequence, so a day with no incomplete sections also skips
			// the view.
			var skipRPView = 
				RunInfo.CoreLoopState.GetScheduleOfTheDay(eventState.Day)
				.Where(x => x.State is CoreLoopSectionState.EState.Incomplete)
				.All(x => x.DontShowScheduleAfter);

			var hasPrev = RunInfo.CoreLoopState.TryGetPreviousSectionState(out var previousState);
			var justCameFromSS = hasPrev && previousState.EventId == EventTypes.ScheduleSelection;
			var dontShow = hasPrev && previousState.DontShowScheduleAfter;
			
			// The run-progress view goes first only for a non-starter-pack event on a day that
			// isn't skipped, and only when any previous section is neither a schedule selection
			// nor flagged DontShowScheduleAfter. For example, right after a schedule selection the
			// event opens directly.
			if (evt.EventTypeId != EventTypes.ChooseStarterPack && !skipRPView)
			{
				if (!hasPrev || !justCameFromSS)
				{
					if (!dontShow)
					{
						// RunEvent is handed over as an unstarted coroutine, and
						// ShowRunProgressView runs it after its own screen completes.
						yield return ShowRunProgressView(RunEvent(eventState.EventId));
						yield break;
					}
				}
			}

			yield return RunEvent(eventState.EventId);
		}

		// Exit step for the win and lose screens: it deletes the save, which resets RunInfo, and
		// shows the menu.
		IEnumerator ReturnToMenu(Node n)
		{
			DeleteSave();
			MainMenu.Visible = true;
			yield break;
		}
	}

	public void PrintCoreLoopState()
	{
		GD.Print(RunInfo.CoreLoopState.ToString());
	}

	/// <summary>
	/// On day 0 or earlier it just runs completed. Otherwise it adds the ScheduleTransition screen,
	/// outside OpenScene, so no section is marked and nothing is saved, and it hides any open
	/// transition. completed runs from EventCompleted, alongside a coroutine that keeps the screen
	/// until the wipe's in-animation stops.
	/// </summary>
	IEnumerator ShowRunProgressView(IEnumerator completed)
	{
		if (RunInfo.Day <= 0) // Don't show the schedule view on the first day
		{
			yield return completed;
			yield break;
		}

		var instance = _scheduleTransitionScreen.Instantiate<ScheduleTransition>();
		AddChild(instance);
		instance.EventCompleted += () =>
		{
			IEnumerator RunCompleted()
			{
				yield return completed;
			}

			IEnumerator RemoveWhenTransitionDone()
			{
				while (_transitionWipeScreen.AnimationPlayer.IsPlaying()
				       && _transitionWipeScreen.AnimationPlayer.CurrentAnimation == _transitionWipeScreen.AnimationIn)
				{
					yield return null;
				}

				RemoveChild(instance);
				instance.QueueFree();
			}

			CoroutineRunner.Run(CoroutineRunner.WaitAll(RunCompleted(), RemoveWhenTransitionDone()));
		};

		if (_transitionIsOpen)
		{
			yield return HideTransition();
		}
	}

	/// <summary>
	/// Opens schedule selection with an empty pool id and no parameters, using the default flags,
	/// so its completion marks the active section and saves. Its exit continues with
	/// StartNextEvent.
	/// </summary>
	IEnumerator ScheduleSelection()
	{
		yield return OpenScene<ScheduleSelection>(_scheduleSelectionScreen, InitializeSelection, ContinueRun);

		if (_transitionIsOpen)
		{
			yield return HideTransition();
		}

		static IEnumerator InitializeSelection(ScheduleSelection s)
		{
			s.InitializeEvent(string.Empty, Array.Empty<string>());
			yield break;
		}

		IEnumerator ContinueRun(Node n)
		{
			yield return StartNextEvent();
		}
	}

	/// <summary>
	/// Opens the transition first if the event type asks for one and none is open. It uses the
	/// event's scene override, or failing that the type's scene. OpenScene returns once the scene
	/// is added and initialized, not when the scene completes, so the transition is hidden right
	/// after to reveal it.
	/// </summary>
	public IEnumerator RunEvent(string eventId)
	{
		var evtData = GameDb.EventsRepository.GetEventData(eventId);
		var evtTypeId = evtData.EventTypeId;
		var evtType = GameDb.EventTypeRepository.GetEventType(evtTypeId);

		if (evtType.ShowSceneTransition && !_transitionIsOpen)
		{
			yield return OpenTransition();
		}

		// if the scene override is null then we try to get the base scene
		if (!evtData.TryGetSceneOverride(out var eventScene))
		{
			eventScene = GameDb.EventTypeRepository.GetScene(evtData.EventTypeId);
		}

		yield return OpenScene<Godot.Node>(eventScene, InitializeScene, ContinueAfterEvent);

		if (_transitionIsOpen)
		{
			yield return HideTransition();
		}

		IEnumerator InitializeScene(Node n)
		{
			if (n is IEvent evt)
			{
				evt.InitializeEvent(evtData.PoolId, evtData.Parameters);
			}
			yield break;
		}

		// After a combat that did not end the run, it reads the combat entry from the previous
		// section, the same way the _CombatReward branch does, and shows the reward screen instead
		// of moving straight on.
		IEnumerator ContinueAfterEvent(Node n)
		{
			if (!RunInfo.IsRunCompleted() && evtData.EventTypeId == EventTypes.Combat)
			{
				if (!RunInfo.CoreLoopState.TryGetPreviousSectionState(out var combatData))
				{
					throw new Exception("Failed to acquire combat data");
				}

				var combatPoolEntry =
					JsonSerializer.Deserialize<CombatPoolRepository.CombatPoolEntry>(combatData.AdditionalStateInfoObject);

				if (string.IsNullOrEmpty(combatPoolEntry.OpponentId))
				{
					throw new Exception("Failed to deserialize combat data");
				}

				yield return RunRewardScreen(combatPoolEntry);
				yield break;
			}

			yield return StartNextEvent();
		}
	}

	/// <summary>
	/// A non-blank fixed pool shows its screen first, and that screen marks the active section. The
	/// random screen that follows it runs with progressStates false, so it neither needs nor marks
	/// a section. With no fixed pool, the random screen marks the section itself. With neither
	/// pool, it goes straight to StartNextEvent.
	/// </summary>
	IEnumerator RunRewardScreen(CombatPoolRepository.CombatPoolEntry combatPoolEntry)
	{
		if(!string.IsNullOrEmpty(combatPoolEntry.FixedRewardPoolId) && !string.IsNullOrWhiteSpace(combatPoolEntry.FixedRewardPoolId))
		{
			yield return RunFixedRewardScreen(combatPoolEntry.FixedRewardPoolId, () => CoroutineRunner.Run(RunRandomRewardScreen(false)));
		}else
		{
			yield return RunRandomRewardScreen(true);
		}

		IEnumerator RunRandomRewardScreen(bool progressStates = true)
		{
			if (!string.IsNullOrEmpty(combatPoolEntry.RandomRewardPoolId) && !string.IsNullOrWhiteSpace(combatPoolEntry.RandomRewardPoolId))
			{
				yield return RunRewardScreen(combatPoolEntry.RandomRewardPoolId, combatPoolEntry.MinQuantity, combatPoolEntry.MaxQuantity, combatPoolEntry.CoinReward, () => CoroutineRunner.Run(StartNextEvent()), progressStates);
			}
			else
			{
				yield return StartNextEvent();
			}
		}
	}

	/// <summary>
	/// Uses the scene registered for the Reward event type, initialized with the pool id and no
	/// parameters. On completion it only invokes the callback, which for RunRewardScreen chains the
	/// random reward.
	/// </summary>
	public IEnumerator RunFixedRewardScreen(string poolId, Action completed)
	{
		var scene = GameDb.EventTypeRepository.GetScene("Reward");
		yield return OpenScene<Node>(scene, InitializeReward, CompleteReward);

		if (_transitionIsOpen)
		{
			yield return HideTransition();
		}

		IEnumerator InitializeReward(Node n)
		{
			if (n is not IEvent reward)
			{
				throw new Exception("Reward screen is not of type 'IEvent'");
			}
			else
			{
				reward.InitializeEvent(poolId, Array.Empty<string>());
			}
			yield break;
		}

		IEnumerator CompleteReward(Node n)
		{
			completed?.Invoke();
			yield break;
		}
	}

	/// <summary>
	/// The quantities and coins reach the scene as strings in the order min, max, coins. For
	/// example, 1, 3 and 5 become ["1", "3", "5"].
	/// </summary>
	public IEnumerator RunRewardScreen(string poolId, int minQuantity, int maxQuantity, int coins, Action completed, bool progressStates = true)
	{
		var scene = GameDb.EventTypeRepository.GetScene("Reward");
		yield return OpenScene<Node>(scene, InitializeReward, CompleteReward, progressStates: progressStates);

		if (_transitionIsOpen)
		{
			yield return HideTransition();
		}

		IEnumerator InitializeReward(Node n)
		{
			if (n is not IEvent reward)
			{
				throw new Exception("Reward screen is not of type 'IEvent'");
			}
			else
			{
				reward.InitializeEvent(poolId, new string[] { minQuantity.ToString(), maxQuantity.ToString(), coins.ToString() });
			}
			yield break;
		}

		IEnumerator CompleteReward(Node n)
		{
			completed?.Invoke();
			yield break;
		}
	}

	/// <summary>
	/// Builds a throwaway run for trying one event. It reinitializes GameDb and RunInfo and adds 1
	/// to 10 random enabled stickers, each holographic when Randf exceeds 0.9, about one in ten. It
	/// then records the first starter pack, adds three items and 5 coins, and opens the scene
	/// through OpenTestScene, which touches no core-loop state, transition or save.
	/// </summary>
	public void TestEvent(string eventId)
	{
		GameDb.Initialize();
		RunInfo.Initialize(true);

		// Refill Memory Book
		RunInfo.StickerBook.ClearAllStickers();
		var countToAdd = RunInfo.RNG.RandiRange(1, 10);
		var filling = GameDb.StickerRepository.GetAllEnabled().ToList();

		for (var i = 0; i < countToAdd; i++)
		{
			// RandiRange includes both ends, so 0 to Count - 1 can pick any index.
			var randSticker = filling[RunInfo.RNG.RandiRange(0, filling.Count - 1)];
			RunInfo.StickerBook.AddSticker(randSticker.StickerId, RunInfo.RNG.Randf() > 0.9f ? Sticker.Effect.Holographic : Sticker.Effect.None);
		}

		// Add standard starter pack. Its section, the schedule's first, is then done, so a schedule
		// selection reads its own section.
		ChooseStarterPack.RecordSelection(GameDb.StarterPackRepository.GetAllStarterPacks().First().Id);
		RunInfo.CoreLoopState.SectionStates[0].State = CoreLoopSectionState.EState.CompletedOrWin;

		// Add standard 3 items.
		RunInfo.SelectedItemIds.Add("Markers");
		RunInfo.SelectedItemIds.Add("GardenHose");
		RunInfo.SelectedItemIds.Add("Football");

		// Add 5 coins for convenience
		RunInfo.Coins = 5;

		var evtData = GameDb.EventsRepository.GetEventData(eventId);

		// If event is combat we need to put out a dummy proload onto the loop list
		if (evtData.EventTypeId == EventTypes.Combat)
		{
			// For a combat event, an incomplete section holding the serialized opponent is
			// inserted at the front, in the same JSON shape that the combat-reward code
			// deserializes.
			if (!GameDb.CombatPoolRepository.GetCombatPool(evtData.PoolId).TryGetRandom(null, null, out var combatData))
			{
				throw new Exception("failed to get opponent");
			}
			var evt = new CoreLoopSectionState()
			{
				EventId = evtData.EventId,
				AdditionalStateInfoObject = JsonSerializer.Serialize(combatData),
				State = CoreLoopSectionState.EState.Incomplete
			};
			RunInfo.CoreLoopState.SectionStates.Insert(0, evt);
		}

		if(!evtData.TryGetSceneOverride(out var eventScene))
		{
			eventScene = GameDb.EventTypeRepository.GetScene(evtData.EventTypeId);
		}

		OpenTestScene<Node>(eventScene, n =>
		{
			if (n is IEvent evt)
			{
				evt.InitializeEvent(evtData.PoolId, evtData.Parameters);
			}
		});
	}

	/// <summary>
	/// Covers the screen before loading. If LoadGame fails, it has already deleted the save, and a
	/// fresh run is initialized instead. Either way StartNextEvent is started as its own coroutine.
	/// </summary>
	public IEnumerator OnContinuePressed()
	{
		yield return this.OpenTransition();
		if (!LoadGame())
			RunInfo.Initialize(true);
		CoroutineRunner.Run(this.StartNextEvent());
	}

	/// <summary>
	/// Acts only when there is no save and Achievements has pending unlocks. _showThanksForPlaying
	/// stays true until the unlock screen completes, which holds back OnNewGamePressed. It returns
	/// the screen, or null when nothing was shown.
	/// </summary>
	public UnlockRewardScreen ShowUnlocks()
	{
		if (this.SaveExists())
		{
			return null;
		}

		if (!Achievements.LoadPendingUnlocks().Any())
		{
			return null;
		}

		_showThanksForPlaying = true;
		var unlockRewardScreen = _unlockScreen.Instantiate<UnlockRewardScreen>();
		unlockRewardScreen.EventCompleted += () =>
		{
			RemoveChild(unlockRewardScreen);
			unlockRewardScreen.QueueFree();
			MainMenu.Visible = true;
			_showThanksForPlaying = false;
		};
		MainMenu.Visible = false;
		AddChild(unlockRewardScreen);

		if (_transitionIsOpen)
		{
			CoroutineRunner.Run(HideTransition());
		}
		return unlockRewardScreen;
	}

	/// <summary>
	/// Waits for any unlock screen first. Without the Start checkpoint and without a save, it sends
	/// the player through the tutorial, which later starts the run through StartRunAfterTutorial.
	/// With a save, it asks for confirmation. After that it covers the screen, deletes the save,
	/// initializes RunInfo and starts the first event.
	/// </summary>
	public IEnumerator OnNewGamePressed()
	{
		while (_showThanksForPlaying)
		{
			yield return null;
		}

		if (!TutorialRunner.HasCompletedCheckpoint("Start") && !SaveExists())
		{
			TutorialRunner.Running = true;

			CoroutineRunner.Run(TutorialRunner.TryRun("Start", null, () => CoroutineRunner.Run(StartRunAfterTutorial()), false));
			yield break;
		}

		if (SaveExists())
		{
			var confirmed = false;
			var confirmationAcquired = false;
			// Sets both flags and hides the popup and darkening. The polling loop below waits on
			// confirmationAcquired.
			void Confirm(bool c)
			{
				confirmed = c;
				MainMenu.NewRunConfirmationPopup.Visible = false;
				MainMenu.DarkenPanel.Visible = false;
				confirmationAcquired = true;
			}

			MainMenu.NewRunConfirmationPopup.ConfirmationResult += Confirm;

			MainMenu.DarkenPanel.Visible = true;
			MainMenu.NewRunConfirmationPopup.Visible = true;

			while (!confirmationAcquired)
			{
				yield return null;
			}

			// Removed after use, because each press subscribes a new local Confirm. A leftover
			// handler would also fire on later confirmations.
			MainMenu.NewRunConfirmationPopup.ConfirmationResult -= Confirm;
			if (!confirmed)
			{
				yield break;
			}
		}

		if (!_transitionIsOpen)
		{
			yield return OpenTransition();
		}
		DeleteSave();
		RunInfo.Initialize(true);
		yield return this.StartNextEvent();

		// Opens the transition, so the nested OnNewGamePressed skips its own. After the run has
		// started, it removes and frees the child named Story and keeps the main menu hidden.
		IEnumerator StartRunAfterTutorial()
		{
			yield return OpenTransition();
			DevConsole.SetContext(this);
			yield return OnNewGamePressed();
			var story = GetNode("Story") as Story;
			RemoveChild(story);
			story.QueueFree();
			MainMenu.Visible = false;
		}
	}

	/// <summary>
	/// Resets the start and combat checkpoints so the tutorial plays again from its beginning. When
	/// it finishes, it returns to the menu, keeping any save and showing unlocks.
	/// </summary>
	public void OnPlayTutorialPressed()
	{
		TutorialRunner.ResetStartStepCheckpoints();
		TutorialRunner.ResetCombatCheckpoints();
		TutorialRunner.Running = true;
		CoroutineRunner.Run(TutorialRunner.TryRun("Start", null, () => BackToMenu(deleteSave: false, showUnlocks: true), true));
	}

	/// <summary>
	/// The menu stays darkened until the popup raises Closed. Like the language popup, it is
	/// centred in the viewport.
	/// </summary>
	public void OnFeedbackPressed()
	{
		var popup = _feedbackScene.Instantiate() as PopupBox_OpenFeedbackForm;
		MainMenu.DarkenPanel.Visible = true;
		popup.Closed += () =>
		{
			MainMenu.DarkenPanel.Visible = false;
		};
		AddChild(popup);
		popup.GlobalPosition = GetViewportRect().Size / 2 - popup.Size / 2;
	}

	/// <summary>
	/// The Back handler unsubscribes itself before freeing the popup, so the button's event holds
	/// no handler after the popup is gone.
	/// </summary>
	public void OnEarlyAccesPressed()
	{
		var popup = _earlyAccessScene.Instantiate() as Control;
		var backButton = popup.GetNode<BackButton>("BackButton");
		popup.GetNode<BackButton>("BackButton").Pressed += UnloadPopup;
		AddChild(popup);

		void UnloadPopup()
		{
			backButton.Pressed -= UnloadPopup;
			popup.QueueFree();
		}
	}

	/// <summary>
	/// Quits on a close request, which is needed because AutoAcceptQuit is off. A localization
	/// change refreshes the button texts, which come from Utu.Tr.
	/// </summary>
	public override void _Notification(int what)
	{
		if (what == NotificationWMCloseRequest)
		{
			GetTree().Quit();
		}

		if(what == UtuNotifications.LocalizationChanged)
		{
			UpdateButtons();
		}
	}

	/// <summary>
	/// The Exit button takes the same path as closing the window.
	/// </summary>
	void OnExitPressed()
	{
		_Notification((int)NotificationWMCloseRequest);
	}

	void OnMainMenuPressed()
	{
		_Notification((int)NotificationWMCloseRequest);
	}

	/// <param name="initialize">The things to do before the scene transition hides the old screen. Will always work.</param>
	/// <param name="exit">The things to do after the scene transition hides the old screen.</param>
	/// <param name="recoverObjects">Recovers persistent objects such as the sticker book and player cards</param>
	public IEnumerator OpenScene<T>(PackedScene scene, Func<T, IEnumerator> initialize = null, Func<T, IEnumerator> exit = null, bool progressStates = true, bool saveGame = true, bool recoverObjects = true) where T : Node
	{
		// The initialize coroutine runs to the end before the section lookup, which throws when
		// progressStates is set and no section is active. Completion is wired only for IView
		// scenes. OpenScene returns right after setup, and everything after completion happens in
		// Completed.
		var instance = scene.Instantiate<T>();
		AddChild(instance);

		// Guarantee transition object is always on top.
		_transitionWipeScreen.MoveToFront();

		if (initialize != null)
		{
			yield return initialize(instance);
		}

		// Captured when the scene opens, so completion marks this section even if another section
		// becomes active later. It stays null when progressStates is false and is then never read.
		CoreLoopSectionState state = null;
		if (progressStates && !RunInfo.CoreLoopState.TryGetActiveSectionState(out state))
		{
			throw new Exception("Failed to get active state");
		}

		if (instance is IView view)
		{
			view.EventCompleted += Completed;
		}

		DevConsole.SetContext(instance);

		// Move the pause menu to the front as it is a child of the main scene.
		_pauseMenu?.MoveToFront();
		_transitionWipeScreen.MoveToFront();
		yield break;

		// Unsubscribes first so it runs once per scene, then clears CoroutineRunner's queue and
		// recovers objects if asked. The section is marked only if it is still Incomplete, so a
		// section already marked isn't marked again and the four-toys achievement isn't counted
		// twice for it.
		void Completed()
		{
			view.EventCompleted -= Completed;
			CoroutineRunner.ClearQueue();
			if (recoverObjects)
			{
				RecoverObjects();
			}


			if (progressStates)
			{
				if (state.State == CoreLoopSectionState.EState.Incomplete)
				{
					state.State = CoreLoopSectionState.EState.CompletedOrWin;
					if (RunInfo.SelectedItemIds.Count >= 4)
					{
						Achievement.HaveFourToysAtOnce.Progress();
					}
					// StoreStats is deferred to idle time through ProgressAchievementsDeferred
					// instead of running inside the completion handler.
					CallDeferred(MethodName.ProgressAchievementsDeferred);
					GD.Print($"Marked '{state.EventId}' as '{state.State.ToString()}'");
				}
			}

			DevConsole.SetContext(this);

			if (saveGame)
			{
				// Saving after the section is marked means a reloaded run resumes at the following
				// section.
				this.SaveGame();
			}

			// The removal is pushed before the exit step runs. If the exit opens a transition,
			// OpenTransition drains the stack once the wipe covers the screen, so the old scene
			// disappears out of sight. Otherwise the drain after the exit removes it, and by then
			// the stack may already be empty.
			IEnumerator RunOnceTransitionHidesScreenTasks()
			{
				// This needs to occurr after the the RP view has been added.
				_onceTransitionHidesScreen.Push(() =>
				{
					RemoveChild(instance);
					instance.QueueFree();

					// Move the pause menu to the front as it is a child of the main scene.
					_pauseMenu?.MoveToFront();
					_transitionWipeScreen.MoveToFront();
				});

				if (exit != null)
				{
					yield return exit(instance);
				}

				ProcessPostTransitionStack();
				yield break;
			}

			CoroutineRunner.Run(RunOnceTransitionHidesScreenTasks());
		}
	}

	/// <summary>
	/// Target of the deferred call queued in OpenScene's completion. It pushes the progressed stats
	/// through SteamUserStats.
	/// </summary>
	public void ProgressAchievementsDeferred()
	{
		SteamUserStats.StoreStats();
	}

	public void MoveMenusToFront()
	{
		_pauseMenu?.MoveToFront();
		_transitionWipeScreen.MoveToFront();
	}

	/// <summary>
	/// Hides the card container and moves each player card back into it, resetting the card's hover
	/// state, turning off edit mode and hiding it. It then reapplies the sticker book snapshot and
	/// makes the book unselected and unselectable.
	/// </summary>
	public void RecoverObjects()
	{
		PlayerCardsContainer.Visible = false;
		foreach (var card in RunInfo.PlayerCards.ToList())
		{
			card.OnMouseExited();
			card.GetParent()?.RemoveChild(card);
			PlayerCardsContainer.AddChild(card);
			card.SetEditMode(false);
			card.Visible = false;
		}
		RunInfo.StickerBook.SetNodeData(_stickerBookNodeData, false);
		RunInfo.StickerBook.SetSelected(false);
		RunInfo.StickerBook.SetSelectable(false);
	}

	/// <param name="initialize">The things to do before the scene transition hides the old screen. Will always work.</param>
	/// <param name="exit">The things to do after the scene transition hides the old screen.</param>
	public T OpenTestScene<T>(PackedScene scene, Action<T> initialize = null, Action<T> exit = null) where T : Node
	{
		// A synchronous counterpart of OpenScene with no coroutines, section marking, transition
		// or save. On completion it recovers objects, points the console back here, calls exit and
		// frees the scene.
		var instance = scene.Instantiate<T>();
		AddChild(instance);
		initialize?.Invoke(instance);
		MainMenu.Visible = false;

		if (instance is IView view)
		{
			view.EventCompleted += Completed;
		}

		DevConsole.SetContext(instance);
		return instance;
		void Completed()
		{
			view.EventCompleted -= Completed;
			RecoverObjects();
			DevConsole.SetContext(this);
			exit?.Invoke(instance);
			instance.QueueFree();
		}
	}

	/// <summary>
	/// Writes the card container tree, the sticker book tree and the run info, the same as SaveGame
	/// but without the leading version line.
	/// </summary>
	public void SaveTutorialRP()
	{
		if (!Directory.Exists(SaveGameDirectoryPath))
		{
			Directory.CreateDirectory(SaveGameDirectoryPath);
		}

		// Opening in Write mode truncates any existing file, so each save replaces the last one
		// whole.
		using var saveFile = FileAccess.Open(SaveGameFilePath, FileAccess.ModeFlags.Write);

		SaveRecursive(saveFile, PlayerCardsContainer);
		SaveRecursive(saveFile, RunInfo.StickerBook);
		Save(saveFile, this);
	}

	/// <summary>
	/// Lines are written as version, card container tree, sticker book tree, then run info.
	/// SaveRecursive writes a node before its children, so when LoadGame reads the lines in order,
	/// each node's parent is built before the node itself.
	/// </summary>
	public void SaveGame()
	{
		if (!Directory.Exists(SaveGameDirectoryPath))
		{
			Directory.CreateDirectory(SaveGameDirectoryPath);
		}

		using var saveFile = FileAccess.Open(SaveGameFilePath, FileAccess.ModeFlags.Write);

		// This will always be version zero or get removed by a version 1
		saveFile.StoreLine(_saveFileVersion);
		SaveRecursive(saveFile, PlayerCardsContainer);   // Returns all game objects.
		SaveRecursive(saveFile, RunInfo.StickerBook);    // Returns all game objects.
		Save(saveFile, this);            // Returns all run info.
	}

	/// <summary>
	/// With resetRunInfo, the in-memory run is reset as well. UpdateButtons then calls SaveExists,
	/// which finds no file and returns without deleting again.
	/// </summary>
	public void DeleteSave(bool resetRunInfo = true)
	{
		if (File.Exists(SaveGameFilePath))
		{
			File.Delete(SaveGameFilePath);
		}

		if (resetRunInfo)
		{
			RunInfo.Reset();
		}

		UpdateButtons();
	}

	/// <summary>
	/// Does more than test for the file: it reads the first line, and on a version mismatch it
	/// deletes the save. Through DeleteSave's default, that also resets RunInfo, so calling this
	/// can wipe the current run state.
	/// </summary>
	public bool SaveExists()
	{
		if (!FileAccess.FileExists(SaveGameFilePath))
		{
			return false;
		}

		bool versionCorrect;
		using (var file = FileAccess.Open(SaveGameFilePath, FileAccess.ModeFlags.Read))
		{
			versionCorrect = file.GetLine() == _saveFileVersion;
		}

		if (!versionCorrect)
		{
			GD.Print("Incompatible save file. Wiped.");
			DeleteSave();
			return false;
		}

		return true;
	}

	public bool LoadGame()
	{
		try
		{
			if (!SaveExists())
			{
				return false;
			}

			// Kept so the generator ends with these values if the file has no run-info line. A
			// run-info line replaces them, and either way they are applied only after every node
			// is built.
			ulong seedCache = RunInfo.RNG.Seed;
			ulong stateCache = RunInfo.RNG.State;
			RunInfo.Initialize(false);

			using var file = FileAccess.Open(SaveGameFilePath, FileAccess.ModeFlags.Read);

			var fileVersion = file.GetLine();
			// Checked again because the file is reopened here. A mismatch throws into the catch
			// block, which deletes the save.
			if (fileVersion != _saveFileVersion)
			{
				throw new Exception("Incompatible save file");
			}

			RunInfo.StickerBook.ClearAllStickers();

			// The cards are copied to a separate list, then each is detached and freed before
			// RunInfo.PlayerCards is cleared.
			var preLoadedHand = new List<Card>();

			preLoadedHand.AddRange(RunInfo.PlayerCards);
			foreach (var card in preLoadedHand)
			{
				card?.GetParent()?.RemoveChild(card);
				card?.QueueFree();
			}
			RunInfo.PlayerCards.Clear();
			preLoadedHand.Clear();

			// We just have to assume that all children are cards
			foreach (var child in PlayerCardsContainer.GetChildren())
			{
				// Cards still in the container are detached, so after loading the container holds
				// only cards rebuilt from the file.
				if (child is Card)
				{
					PlayerCardsContainer.RemoveChild(child);
				}
			}

			// Reads one JSON object per line until the end of the file. A line that fails to parse
			// is logged and skipped, while the rest of the load continues.
			while (file.GetPosition() < file.GetLength())
			{
				var jsonString = file.GetLine();

				// Creates the helper class to interact with JSON.
				var json = new Json();
				var parseResult = json.Parse(jsonString);

				if (parseResult != Error.Ok)
				{
					GD.Print($"JSON Parse Error: {json.GetErrorMessage()} in {jsonString} at line {json.GetErrorLine()}");
					continue;
				}

				// Gets the data from the JSON object.
				var nodeData = new Godot.Collections.Dictionary<string, Variant>((Godot.Collections.Dictionary)json.Data);

				//IF VERSION ZERO
				if (nodeData.TryGetValue(nameof(RunInfo.SelectedItemIds), out var selectedItemIds))
				{
					// A line carrying SelectedItemIds is the run-info line written by Save. Any
					// required key missing here throws and sends the load to the catch block.
					seedCache = (ulong)nodeData["RNGSeed"];
					stateCache = (ulong)nodeData["RNGState"];
					RunInfo.DifficultyLevel = (DifficultyLevel)(int)nodeData["DifficultyLevel"];
					RunInfo.SelectedItemIds = JsonSerializer.Deserialize<List<string>>((string)selectedItemIds);
					RunInfo.Coins = (int)nodeData["Coins"];
					RunInfo.ChosenStarterPackId = (string)nodeData["ChosenStarterPackId"];
					RunInfo.TreasureCoins = (int)nodeData["TreasureCoins"];
					RunInfo.Motivation = (int)nodeData["Motivation"];
					RunInfo.MaxHandSize = (int)nodeData["MaxHandSize"];
					RunInfo.Day = (int)nodeData["Day"];
					RunInfo.CoreLoopState.Load((string)nodeData["CoreLoopData"]);
					RunInfo.CompletedAchievements = JsonSerializer.Deserialize<List<string>>((string)nodeData["CompletedAchievements"]);
					// Optional key. When it is absent, the percentage is recomputed with
					// CalculateStarterUnlockPercentage.
					if (nodeData.TryGetValue("StarterUnlockPercentage", out var starterUnlockPercentage))
					{
						RunInfo.StarterUnlockPercentage = (float)starterUnlockPercentage;
					}
					else
					{
						RunInfo.StarterUnlockPercentage = RunInfo.CalculateStarterUnlockPercentage();
					}
					// The run-info line creates no node, so the node handling below is skipped for
					// it.
					RunInfoStats.Data = JsonSerializer.Deserialize<RunInfoStats.RunInfoStatsData>((string)nodeData["RunStats"]);
					continue;
				}

				Node newObject = null;

				//This run info data is in the form of "Filename" and "Parent" that are used for object instantiation.
				if (nodeData.TryGetValue("Filename", out var filename))
				{
					// A Filename key means the node is instantiated from that scene path. A
					// StickerId key means it is built from the cached sticker scene instead.
					var scene = GD.Load<PackedScene>((string)filename);
					newObject = scene.Instantiate<Node>();
				}
				else if(nodeData.TryGetValue("StickerId", out var stickerId))
				{
					var sticker = Card.CachedStickerScene.Instantiate<Sticker>();
					// The IsHolographic value is stored as an int and cast back to Sticker.Effect.
					sticker.Initialize((string)stickerId, (Sticker.Effect)(int)nodeData["IsHolographic"]);
					sticker.IsOwnedByPlayer = true;
					sticker.SetEditMode(false, false);
					newObject = sticker;
				}

				if (newObject is StickerEffect stickerEffect)
				{
					stickerEffect.Priority = (int)nodeData[nameof(StickerEffect.Priority)];
					stickerEffect.StickerResourceType = (string)nodeData[nameof(StickerEffect.StickerResourceType)];
				}
				
				if (newObject is Card cardObject)
				{
					// Just in case a sticker was being overwritten by every new copy of a starter card being loaded
					cardObject.RemoveAllStickers();
					// It's better that we need to explicitly call this to update the cards than fire off a billion the moment we load in.
					cardObject.AllowRefreshing = false;

					// UniqueId is restored only when the line has it, and the card keeps its own
					// value otherwise.
					if (nodeData.TryGetValue(nameof(Card.UniqueId), out var id))
					{
						cardObject.UniqueId = (string)id;
					}
				}

				var parentPath = nodeData["Parent"].ToString();
				Node parentNode;
				try
				{
					// Saved parent paths keep the '@' of generated node names, while a restored
					// node's name has them as '_' (Godot replaces '@' when a name is set). Any lookup
					// or AddChild failure is logged and rethrown, which sends the whole load to
					// the catch block that deletes the save.
					parentNode = GetNode(parentPath.Replace('@', '_'));
					parentNode.AddChild(newObject);
				}
				catch
				{
					GD.PrintErr("Could not find node: '" + parentPath + "'");
					throw;
				}

				if (nodeData.TryGetValue("Index", out var index))
				{
					// AddChild appends at the end, so the saved Index restores the sibling order.
					parentNode.MoveChild(newObject, (int)index);
				}

				if (nodeData.TryGetValue("name", out var name))
				{
					newObject.Name = (string)name;
				}

				// Only Controls get a size. Their anchors are collapsed to zero so the saved width
				// and height apply as a plain size.
				if (nodeData.TryGetValue("SizeX", out var sizeX) && nodeData.TryGetValue("SizeY", out var sizeY))
				{
					if (newObject is Control controlObject)
					{
						controlObject.SetAnchorsPreset(Control.LayoutPreset.FullRect);

						controlObject.AnchorBottom = 0;
						controlObject.AnchorTop = 0;
						controlObject.AnchorLeft = 0;
						controlObject.AnchorRight = 0;
						controlObject.Size = new Vector2((float)sizeX, (float)sizeY);
					}
				}

				// Position is set by property name, so the one call covers both Node2D and Control
				// nodes.
				newObject.Set(Node2D.PropertyName.Position, new Vector2((float)nodeData["PosX"], (float)nodeData["PosY"]));

				// These keys were applied above. Each other key is set as the property of the same
				// name, and Set ignores names the object lacks.
				string[] forbiddenProperties = new string[] {
						"Filename",
						nameof(StickerEffect.Priority),
						nameof(Card.UniqueId),
						"Parent", 
						"PosX", 
						"PosY", 
						"name", 
						"Index", 
						"SizeX", 
						"SizeY", 
						"StickerId", 
						"IsHolographic" };

				// Set the remaining variables on the object
				foreach (var (evt, value) in nodeData)
				{
					if (!forbiddenProperties.Contains(evt))
					{
						newObject.Set(evt, value);
					}
				}

				if (newObject is Card card)
				{
					card.SetEditMode(false);
				}
			}

			// Once every line is loaded, each card refreshes its effects once with refreshing
			// briefly enabled. It is then added to RunInfo.PlayerCards in container order.
			foreach (var child in PlayerCardsContainer.GetChildren())
			{
				if (child is Card card)
				{
					card.AllowRefreshing = true;
					card.RefreshCardEffects();
					card.AllowRefreshing = false;
					RunInfo.PlayerCards.Add(card);
				}
			}

			// Restored after all nodes are built, so the run continues from the saved generator
			// state.
			RunInfo.RNG.Seed = seedCache;
			RunInfo.RNG.State = stateCache;
			return true;
		}
		catch (Exception ex)
		{
			// Any failure logs the exception and deletes the save, which resets RunInfo. Returning
			// false makes OnContinuePressed start a fresh run.
			GD.PrintErr(ex);
			DeleteSave();
			return false;
		}
	}


	/// <summary>
	/// Writes only this node's own data, without its children. A null result writes no line.
	/// </summary>
	private void Save(FileAccess saveFile, Node node)
	{
		if (node is ISave saveableNode)
		{
			var saveData = saveableNode.Save();
			if (saveData is not null)
			{
				var jsonString = Json.Stringify(saveData);


				// Store the save dictionary as a new line in the save file.
				saveFile.StoreLine(jsonString);
			}
		}

		UpdateButtons();
	}

	/// <summary>
	/// Pre-order walk: a node's line comes before its children's lines, and nodes that aren't ISave
	/// or return null add no line.
	/// </summary>
	private void SaveRecursive(FileAccess saveFile, Node node)
	{
		if (node is ISave saveableNode)
		{
			var saveData = saveableNode.Save();
			if (saveData is not null)
			{
				var jsonString = Json.Stringify(saveData);

				// Store the save dictionary as a new line in the save file.
				saveFile.StoreLine(jsonString);
			}
		}

		foreach (Node nodeChild in node.GetChildren())
		{
			this.SaveRecursive(saveFile, nodeChild);
		}
	}

	/// <summary>
	/// Keys must match what LoadGame reads, and the SelectedItemIds key is what marks this line as
	/// run info. Lists and stats are nested as JSON strings, and the core-loop state is stored
	/// through ToString and read back with CoreLoopState.Load.
	/// </summary>
	public Godot.Collections.Dictionary<string, Variant> Save()
	{
		var dict = new Godot.Collections.Dictionary<string, Variant>();
		dict.Add(nameof(RunInfo.DifficultyLevel), (int)RunInfo.DifficultyLevel);
		dict.Add(nameof(RunInfo.SelectedItemIds), JsonSerializer.Serialize(RunInfo.SelectedItemIds));
		dict.Add(nameof(RunInfo.Coins), RunInfo.Coins);
		dict.Add(nameof(RunInfo.ChosenStarterPackId), RunInfo.ChosenStarterPackId);
		dict.Add(nameof(RunInfo.Motivation), RunInfo.Motivation);
		dict.Add(nameof(RunInfo.MaxHandSize), RunInfo.MaxHandSize);
		dict.Add(nameof(RunInfo.Day), RunInfo.Day);
		dict.Add("CoreLoopData", RunInfo.CoreLoopState.ToString());
		dict.Add(nameof(RunInfo.TreasureCoins), RunInfo.TreasureCoins);
		dict.Add("RNGSeed", RunInfo.RNG.Seed);
		dict.Add("RNGState", RunInfo.RNG.State);
		dict.Add(nameof(RunInfo.CompletedAchievements), JsonSerializer.Serialize(RunInfo.CompletedAchievements));
		dict.Add(nameof(RunInfo.StarterUnlockPercentage), RunInfo.StarterUnlockPercentage);
		dict.Add("RunStats", JsonSerializer.Serialize(RunInfoStats.Data));
		return dict;
	}
}
