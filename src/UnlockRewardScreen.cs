/*
 * Plays a reward sequence as soon as the control is ready: it seeds a random point sampler over
 * the single-reward container and starts a coroutine that reads the pending achievement unlocks.
 * The stages run in a fixed order: new stickers in batches, then new starter packs one at a time,
 * then week unlocks. Each stage clears its container, instantiates reward scenes, plays the appear
 * animation and then the idle one, and waits for a left click followed by a press animation. The
 * `_hasInput` flag is set by `_Input` and consumed by `WaitForInput`, and that is what moves the
 * sequence forward. After every stage, pending unlocks are cleared and `EventCompleted` is raised.
 */
using Godot;
using Godot.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


public partial class UnlockRewardScreen : Control, IEvent, IView
{
	// Events
	public event Action EventCompleted;

	#region Node references

	[Export] public Control SingleRewardContainer;
	[Export] public Control StickersRewardContainer;
	[Export] public Control StickersRewardRoot;
	[Export] public Control SingleRewardRoot;
	[Export] public AnimationPlayer AnimationPlayer;
	[Export] public Label[] RewardLabels;

	#endregion

	#region Unlock reward settings

	[Export] public int RewardGridSizeX = 20;
	[Export] public int RewardGridSizeY = 20;
	/// <summary>
	/// Number of stickers shown per screen. It must be above zero for the batch loop to advance;
	/// for example, 12 stickers at 5 per screen give batches of 5, 5 and 2.
	/// </summary>
	[Export] private int _stickersAtOnce = 5;
	[Export] private string _starterPackAppearAnimation = "GainedReward_Appear_Animation";
	[Export] private string _stickersAppearAnimation = "GainedReward_Appear_Animation";
	[Export] private string _gainedStarterPackIdleAnimation  = "GainedReward_Idle_Animation";
	[Export] private string _stickersIdleAnimation  = "GainedReward_Idle_Animation";
	[Export] private string _starterPackPressAnimation = "GainedReward_Press_Animation";
	[Export] private string _gainedStickersPressAnimation = "GainedReward_Press_Animation";
	[Export] private string _stickerAppearAnimation = "Sticker_Appear_Animation";
	[Export] private float _delayBetweenStickerRevealSeconds = 0.1f;
	/// <summary>
	/// When true, each new sticker's inner "Sticker" node is scaled to zero and its animation
	/// stopped, so it stays hidden until `RevealStickersCoroutine` plays the appear animation on
	/// it.
	/// </summary>
	[Export] private bool _setStickerScaleToZeroBeforeAppear = false;

	[Export] private string[] _holoStickerIds = new string[5] {
		"TopHat",
		"Wand",
		"Crocodile",
		"Dragon",
		"Stegosaur"
	};

	#endregion

	// Fields
	private bool _hasInput;
	private FavPointRandomPointSampler _pointSampler;
	/// <summary>
	/// Holds the staggered reveal started by `ShowStickers`, so `RunGainStickers` can stop it when
	/// a batch is dismissed.
	/// </summary>
	private Coroutine _showStickersCoroutine;
	private bool _showStickers;

	public override void _Ready()
	{
		// `??=` keeps a sampler that is already assigned, so only a missing one is created before
		// `Init`.
		_pointSampler ??= new FavPointRandomPointSampler();
		_pointSampler.Init(
			SingleRewardContainer.Size,
			new Vector2I(RewardGridSizeX, RewardGridSizeY),
			0.3);

		// The sequence starts on entering the tree; `InitializeEvent` does nothing, so no setup
		// call is needed first.
		CoroutineRunner.Run(GainUnlocks());
	}

	public void InitializeEvent(string poolId, string[] parameters) {}

	public override void _Input(InputEvent @event)
	{
		// Only a press of the left button counts, and only while the pause menu is closed;
		// releases and other buttons are ignored.
		if (@event is InputEventMouseButton mouseEvent && mouseEvent.Pressed &&
			mouseEvent.ButtonIndex == MouseButton.Left && !PauseMenu.IsPauseMenuOpen)
		{
			_hasInput = true;
		}
	}

	private IEnumerator GainUnlocks()
	{
		yield return RunGainUnlocks();

		// Raised only after the whole sequence, including the clearing of pending unlocks, has
		// finished.
		EventCompleted?.Invoke();
	}

	private IEnumerator RunGainUnlocks()
	{
		var newUnlocks = Achievements.LoadPendingUnlocks();


		string[] newUnlockedStickers = GameDb.StickerRepository
		   .GetNewUnlockedStickers(newUnlocks)
		   .Select(s => s.StickerId)
		   .ToArray();
		yield return RunGainStickers(newUnlockedStickers);

		var unlockedStarterPacks = GameDb.StarterPackRepository
			.GetNewUnlockedStarterPacks(newUnlocks)
			.Select(p => p.Id)
			.Take(10)
			.ToArray();
		yield return RunGainStarterPacks(unlockedStarterPacks);

		// Each week unlock checks its own achievement, so when both are pending, week 2 is shown
		// before week 3.
		if (newUnlocks.Contains(Achievement.WinWeek1Easy.Name))
		{
			yield return RunGainWeekUnlock(2);
		}

		if (newUnlocks.Contains(Achievement.WinWeek2Easy.Name))
		{
			yield return RunGainWeekUnlock(3);
		}

		// Pending unlocks are cleared only after every reward screen has been dismissed.
		Achievements.ClearPendingUnlocks();
	}

	private IEnumerator RunGainStarterPacks(string[] unlockedStarterPacks)
	{
		StickersRewardRoot.Visible = false;
		SingleRewardRoot.Visible = false;

		for (int i = 0; i < unlockedStarterPacks.Length; ++i)
		{
			// Clear previously instantiated items
			for(int j = SingleRewardContainer.GetChildCount() - 1; j >= 0; --j)
			{
				var child = SingleRewardContainer.GetChild(j);
				// `RemoveChild` detaches the node right away, so the new reward is the only child,
				// while `QueueFree` defers deletion to the end of the frame.
				SingleRewardContainer.RemoveChild(child);
				child.QueueFree();
			}

			InstantiateStarterPackReward(unlockedStarterPacks[i]);

			SingleRewardRoot.Visible = true;
			yield return PlayAnimation(_starterPackAppearAnimation);
			// The idle animation runs while the screen waits for a click; `PlayAnimation` stops it
			// before the press animation starts.
			AnimationPlayer.Play(_gainedStarterPackIdleAnimation);

			yield return WaitForInput(GainedSingleRewardPress);
		}
	}

	private IEnumerator RunGainWeekUnlock(int week)
	{
		StickersRewardRoot.Visible = false;
		SingleRewardRoot.Visible = false;

		// Clear previously instantiated items
		for (int j = SingleRewardContainer.GetChildCount() - 1; j >= 0; --j)
		{
			var child = SingleRewardContainer.GetChild(j);
			SingleRewardContainer.RemoveChild(child);
			child.QueueFree();
		}

		InstantiateWeekUnlock(week);

		SingleRewardRoot.Visible = true;
		yield return PlayAnimation(_starterPackAppearAnimation);
		AnimationPlayer.Play(_gainedStarterPackIdleAnimation);

		yield return WaitForInput(GainedSingleRewardPress);
	}

	private IEnumerator RunGainStickers(string[] unlockedStickers, Sticker.Effect stickerEffect = Sticker.Effect.None)
	{
		StickersRewardRoot.Visible = false;
		SingleRewardRoot.Visible = false;

		for (int i = 0; i < unlockedStickers.Length; i += _stickersAtOnce)
		{
			// Clear previously instantiated items
			for (int j = StickersRewardContainer.GetChildCount() - 1; j >= 0; --j)
			{
				var child = StickersRewardContainer.GetChild(j);
				StickersRewardContainer.RemoveChild(child);
				child.QueueFree();
			}

			// `Take` with a range clamps at the array end; for 12 stickers, the pass with i = 10
			// takes only items 10 and 11.
			InstantiateStickerRewards(unlockedStickers.Take(new System.Range(i, i + _stickersAtOnce)), stickerEffect);

			StickersRewardRoot.Visible = true;
			yield return PlayAnimation(_stickersAppearAnimation);
			AnimationPlayer.Play(_stickersIdleAnimation);

			yield return WaitForInput(GainedStickersRewardPress);
			// Cancels any reveal still running for this batch before the next batch replaces the
			// children.
			_showStickersCoroutine?.Stop();
			_showStickers = false;
			_showStickersCoroutine = null;
		}
	}

	private void InstantiateStickerRewards(
		IEnumerable<string> stickers, 
		Sticker.Effect stickerEffect)
	{
		var node = StickersRewardContainer;

		// `RunGainUnlocks` passes no effect, so on that path the label reads the translated
		// "NEW_STICKER".
		var text = stickerEffect switch
		{
			Sticker.Effect.Holographic => "UNLOCKED_HOLO_STICKER".Tr(), // Hologram
			Sticker.Effect.Gold => "UNLOCKED_GOLD_STICKER".Tr(),// Golden Sticker
			Sticker.Effect.Disposable => "UNLOCKED_DISPOSABLE_STICKER".Tr(),// Disposable Sticker
			Sticker.Effect.Worn => "UNLOCKED_WORN_STICKER".Tr(),// Worn Sticker
			_ => "NEW_STICKER".Tr() // Sticker
		};

		SetText(text);

		foreach (var stickerId in stickers)
		{
			var stickerPb = GD.Load<PackedScene>("res://Core/Sticker/Sticker.tscn");
			var stickerObj = stickerPb.Instantiate<Sticker>();
			stickerObj.Initialize(stickerId, stickerEffect);
			stickerObj.IsOwnedByPlayer = true;
			stickerObj.SetEditMode(false, false);
			node.AddChild(stickerObj);

			if (_setStickerScaleToZeroBeforeAppear)
			{
				var container = stickerObj.GetNode<Control>("Sticker");
				stickerObj.AnimationPlayer.Stop();
				container.Scale = Vector2.Zero;
			}

			// `Size` here is still the scene's default; the sticker is resized to its texture on
			// the next lines, with the pivot centred so scaling grows it from the middle.
			stickerObj.Position = _pointSampler.GenerateNextPoint() + stickerObj.Size / 2f;
			var stickerSize = stickerObj.Texture.Texture.GetSize();
			stickerObj.CustomMinimumSize = stickerSize;
			stickerObj.Size = stickerSize;
			stickerObj.PivotOffset = stickerSize / 2f;
		}

		node.GetParent<Control>().Visible = true;
	}

	private void InstantiateStarterPackReward(string starterPackId)
	{
		var node = SingleRewardContainer;

		SetText("UNLOCKED_STARTER_PACK".Tr());

		var obj = GD
			.Load<PackedScene>("res://Core/ChooseStarterPack/StarterPack/StarterPack.tscn")
			.Instantiate<StarterPack>();
		obj.Initialize(starterPackId);
		node.AddChild(obj);

		// Offset by half the pack's current size from the next sampled point.
		obj.Position = _pointSampler.GenerateNextPoint() + obj.Size / 2f;
		node.GetParent<Control>().Visible = true;
	}

	private void InstantiateWeekUnlock(int week)
	{
		var node = SingleRewardContainer;

		SetText("TOPBAR_WEEK".Tr(week));

		var obj = GD
			.Load<PackedScene>("res://Core/ScheduleSelection/ScheduleWeek.tscn")
			.Instantiate<ScheduleWeek>();

		obj.Process = false;
		// The week panel gets a fixed size, and `Process` is turned off before it enters the tree.
		obj.CustomMinimumSize = new Vector2(1250, 303);
		obj.Size = obj.CustomMinimumSize;
		obj.PivotOffset = Size / 2f;
		node.AddChild(obj);

		// Tilts the whole container by 10 degrees, which also tilts anything added to it later.
		node.Rotation = Mathf.DegToRad(10f);
		node.GetParent<Control>().Visible = true;
	}

	private IEnumerator GainedSingleRewardPress()
	{
		return PlayAnimation(_starterPackPressAnimation);
	}

	private IEnumerator GainedStickersRewardPress()
	{
		return PlayAnimation(_gainedStickersPressAnimation);
	}

	public void ShowStickers()
	{
		// `_showStickers` must be true for the reveal loop to continue, and it is reset after each
		// sticker batch is dismissed.
		_showStickersCoroutine = new Coroutine(RevealStickersCoroutine());
		_showStickers = true;
		CoroutineRunner.Run(_showStickersCoroutine);
	}

	private IEnumerator RevealStickersCoroutine()
	{
		// The child count is re-read on each pass, and every sticker waits one delay first; with 5
		// stickers at 0.1 s, the last one appears after 0.5 s.
		for (int i = 0; i < StickersRewardContainer.GetChildCount(); ++i)
		{
			yield return new WaitForSeconds(_delayBetweenStickerRevealSeconds, applyGameSpeed: false);

			// The loop stops if the screen was freed, the children were removed, or the reveal was
			// cancelled after a batch was dismissed.
			if (!IsInstanceValid(this) || i >= StickersRewardContainer.GetChildCount() || !_showStickers)
			{
				break;
			}
			
			var child = StickersRewardContainer.GetChild(i);

			if (child is Sticker sticker)
			{
				sticker.AnimationPlayer.Play(_stickerAppearAnimation);
			}
		}
	}

	private IEnumerator PlayAnimation(string name)
	{
		// Clear any pending animation
		AnimationPlayer.Stop();

		// First seek will avoid skipping animation frame 0
		AnimationPlayer.Play(name);
		AnimationPlayer.Stop();
		AnimationPlayer.Seek(0, true);

		AnimationPlayer.Play(name);

		// The wait lasts frame by frame until the player stops, so the named animations must not
		// loop, or the coroutine never finishes.
		while (AnimationPlayer.IsPlaying())
		{
			yield return null;
		}
	}

	private IEnumerator WaitForInput(Func<IEnumerator> func)
	{
		// Reset here so that a click made during the appear animation does not skip this wait.
		_hasInput = false;
		while (!_hasInput)
		{
			yield return null;
		}

		_hasInput = false;
		// The wait ends only once the press animation returned by `func` has finished playing.
		yield return func();
	}

	private void SetText(string text)
	{
		// Every label in `RewardLabels` shows the same text.
		foreach (var label in RewardLabels)
		{
			label.Text = text;
		}
	}
}
