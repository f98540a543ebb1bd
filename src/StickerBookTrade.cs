/*
 * Runs a sticker-book trade event. InitializeEvent swaps the scene's player placeholder book for
 * the run's own book, fills the opponent book with one pool sticker per player sticker (at least
 * one), and plays the intro. Trade applies the reward book's captured node data to the opponent
 * book, waits for the reward animation and then a fresh press, and makes the opponent book the
 * run's book. Keep plays a decline animation instead. Both paths end by raising EventCompleted.
 */
using System.Collections;
using Godot;

public partial class StickerBookTrade : Control, IEvent, IView
{
	#region Event properties

	[Export]
	public TopBar TopBar;

	#endregion

	[Export]
	public AnimationPlayer AnimationPlayer;

	[Export]
	public StickerBook PlayerStickerBook;

	[Export]
	public StickerBook OpponentStickerBook;

	[Export]
	private TextureButton Keep;

	[Export]
	private TextureButton Trade;

	[Export]
	private Control RewardView;

	[Export]
	private StickerBook RewardStickerBook;

	private NodeData _rewardStickerBookNodeData;

	/// <summary>
	/// Set by _Input on any press; DoTrade clears it after the reward appears, so only a later
	/// press dismisses the reward.
	/// </summary>
	private bool _hasInput = false;

	public event System.Action EventCompleted;

	public override void _Ready()
	{
		Keep.Pressed += OnKeepPressed;
		Trade.Pressed += OnTradePressed;

		EnsureRewardStickerBookDisposedOf();
	}

	public override void _Input(InputEvent @event)
	{
		if (@event.IsPressed())
		{
			_hasInput = true;
		}
	}

	/// <summary>
	/// Captures the reward book's node data and frees the node. The field is then null, so later
	/// calls return early and keep the first capture, which DoTrade applies to the opponent book.
	/// </summary>
	private void EnsureRewardStickerBookDisposedOf()
	{
		if (RewardStickerBook == null)
		{
			return;
		}

		_rewardStickerBookNodeData = RewardStickerBook.CreateNodeData();
		
		RewardStickerBook.ClearAllStickers();
		RewardStickerBook.GetParent()?.RemoveChild(RewardStickerBook);
		RewardStickerBook.QueueFree();

		RewardStickerBook = null;
	}

	private void OnTradePressed()
	{
		CoroutineRunner.Run(DoTrade());
	}

	private void ReplayIntro()
	{
		CoroutineRunner.Run(ReplayIntroCoroutine());
	}

	private IEnumerator ReplayIntroCoroutine()
	{
		yield return new WaitForSeconds(3, true);
		
		AnimationPlayer.Play("StickerBookTrade_Appear_Animation");
		AnimationPlayer.Queue("StickerBookTrade_Idle_Animation");
	}

	private IEnumerator DoTrade()
	{
		// Checked before the run's book is replaced below, so this counts the player's outgoing
		// book.
		if (RunInfo.StickerBook.GetStickerCount() >= 20)
		{
			Achievement.TradeAStickerBookWith20OrMoreStickers.Progress();
		}

		OpponentStickerBook.SetNodeData(_rewardStickerBookNodeData, false);
		OpponentStickerBook.SetEditMode(false, true);

		AnimationPlayer.Play("StickerBookTrade_Reward_Appear_Animation");
		AnimationPlayer.Queue("StickerBookTrade_Reward_Idle_Animation");

		RewardView.Visible = true;

		// Waits only while the appear clip is current; the loop ends once the queued idle clip
		// starts, even though playback continues.
		while (AnimationPlayer.IsPlaying() && AnimationPlayer.CurrentAnimation == "StickerBookTrade_Reward_Appear_Animation")
		{
			yield return null;
		}

		// Cleared here so presses made during the appear animation don't skip the reward view.
		_hasInput = false;

		while (_hasInput == false)
		{
			yield return null;
		}

		// Runs the press animation and the top-bar sticker animation side by side, and resumes
		// only after both finish.
		yield return CoroutineRunner.WaitAll(new IEnumerator[]
		{
			AnimateOutRewardPreview(),
			TopBar.AnimateStickerGained(OpponentStickerBook.GetParent<Control>(), false),
		});

		// The opponent book becomes the run's book only after the animations end; the next
		// InitializeEvent adopts it as PlayerStickerBook because it differs.
		RunInfo.StickerBook = OpponentStickerBook;

		EventCompleted?.Invoke();
	}

	private IEnumerator AnimateOutRewardPreview()
	{
		AnimationPlayer.Play("StickerBookTrade_Reward_Press_Animation");

		while (AnimationPlayer.IsPlaying())
		{
			yield return null;
		}
	}

	private void OnKeepPressed()
	{
		CoroutineRunner.Run(Decline());
	}

	private IEnumerator Decline()
	{
		AnimationPlayer.Play("StickerBookTrade_Decline_Animation");

		while (AnimationPlayer.IsPlaying())
		{
			yield return null;
		}

		EventCompleted?.Invoke();
	}

	public void InitializeEvent(string poolId, string[] parameters)
	{
		RewardView.Visible = false;
		EnsureRewardStickerBookDisposedOf();

		// Moves the placeholder's node data onto the run's book and frees the placeholder. This is
		// skipped once PlayerStickerBook already is the run's book.
		if (PlayerStickerBook != RunInfo.StickerBook)
		{
			var oldRunParKeeperStickerBookNodeData = PlayerStickerBook.CreateNodeData();
			PlayerStickerBook.GetParent()?.RemoveChild(PlayerStickerBook);
			PlayerStickerBook.QueueFree();

			RunInfo.StickerBook.SetNodeData(oldRunParKeeperStickerBookNodeData, false);
			PlayerStickerBook = RunInfo.StickerBook;
		}

		OpponentStickerBook.ClearAllStickers();

		Pool<RewardPoolRepository.RewardPoolRepositoryEntry> rewardPool = GameDb.RewardPoolRepository.GetRewardPool(poolId);

		// One sticker per player sticker, never fewer than one: 0 stickers gives 1, and 7 gives 7.
		int stickersToGenerate = Mathf.Max(1, PlayerStickerBook.GetStickerCount());

		for (int i = 0; i < stickersToGenerate; i++)
		{
			// An empty or exhausted pool, or any non-sticker entry, aborts initialization with an
			// exception.
			if (!rewardPool.TryGetRandom(null, null, out RewardPoolRepository.RewardPoolRepositoryEntry poolEntry))
			{
				throw new System.Exception("Failed to get reward");
			}

			if (poolEntry.RewardTypeId != RewardTypes.Sticker)
			{
				throw new System.Exception($"RewardPool: '{poolEntry.RewardPoolId}'. RewardId: '{poolEntry.RewardId}' is not a sticker");
			}

			OpponentStickerBook.AddSticker(poolEntry.RewardId, poolEntry.RollStickerEffect());
		}

		OpponentStickerBook.ReorderStickersForVisibility();

		PlayerStickerBook.SetEditMode(false, true);
		PlayerStickerBook.SetSelectable(false);
		PlayerStickerBook.SetSelected(false);

		OpponentStickerBook.SetEditMode(false, true);
		OpponentStickerBook.SetSelectable(false);
		OpponentStickerBook.SetSelected(false);

		AnimationPlayer.Play("StickerBookTrade_Appear_Animation");
		AnimationPlayer.Queue("StickerBookTrade_Idle_Animation");
	}
}
