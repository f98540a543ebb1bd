/*
 * Runs a shop screen that fills shelf containers with sticker bags drawn at random from a reward
 * pool, sells them for run coins, and offers a paid reroll of the shelves. InitializeEvent must
 * run first: it parses the parameters, swaps the scene's sticker book for the run's book, and
 * starts the InitializeShelves coroutine. While that coroutine runs, _initializingShelves makes
 * reroll presses do nothing. Purchase, sale and reroll handlers refresh the coin display and the
 * reroll button state from RunInfo.Coins. Hover counts and drag state set the sticker book's
 * target offset and tilt, and _Process eases toward them each frame.
 */
using Godot;
using System;
using System.Collections;
using System.Linq;

[Tool]
public partial class Shop : Control, IEvent, IView
{
	[Export] public StickerBook StickerBook;
	[Export] public CoinAmount CoinPurse;
	
	[Export] public TextureButton BackButtonReference;
	[Export] public Label BackButtonTextReference;
	[Export] public TextureButton Reroll;
	[Export] public RichTextLabel RerollText;
	/// <summary>
	/// Tint applied to the reroll text when the button is disabled; only OnStickerSold sets it back
	/// to white.
	/// </summary>
	[Export] private Color _disableColor = new Color(0xD6ACFFFF);
	
	[Export] public AnimationPlayer StickerAnimationPlayer;
	[Export] public Control[] StickerContainers;
	[Export] private float _stickerBookClickOffset;
	[Export] private Control _stickerBookAnimationRoot;
	[Export] private SellArea _sellArea;
	[Export] private MessageCard _messageCard;

	[Export] private Control[] _stickerBookHoverAreas;
	/// <summary>
	/// Number of hover areas the mouse is inside. Entering adds one and leaving subtracts one, so
	/// overlapping areas keep it above zero until the pointer has left all of them.
	/// </summary>
	private int _stickerBookHoverState;

	private NodeData _stickerBookNodeData;
	/// <summary>
	/// Read by index: 0 and 1 are the minimum and maximum shelf counts, 2 the reroll price, 3
	/// whether duplicates are allowed, 4 whether each sticker can be bought only once.
	/// </summary>
	private string[] _parameters;
	private string _poolId;

	private int _rerollPrice;
	
	private bool _allowDuplicateContent;
	private bool _aStickerCanBeBoughtOnlyOnce;

	/// <summary>
	/// Ordered from smallest to largest. GetStickerPackScene returns the first entry that fits, and
	/// the last entry's int.MaxValue size fits any texture.
	/// </summary>
	private (PackedScene Scene, Vector2I Size)[] _stickerBagSizes;

	/// <summary>
	/// Starts true so a reroll pressed before the first shelf fill is ignored.
	/// </summary>
	private bool _initializingShelves = true;
	private bool _stickerBookIsSelected;
	/// <summary>
	/// Selection state saved when a drag starts and restored when it stops.
	/// </summary>
	private bool _wasStickerBookSelected;
	private bool _isDraggingSticker;
	private bool _rerollUsed;

	public event Action EventCompleted;

	public override void _Ready()
	{
		if (Engine.IsEditorHint())
		{
			return;
		}

		// Because the class is a [Tool], this method returns early in the editor, so signals are
		// only wired up in game.
		BackButtonReference.Pressed += OnEventCompleted;
		Reroll.Pressed += OnReroll;
		_sellArea.StartShow += OnShowSellArea;
		_sellArea.StartHide += OnHideSellArea;

		foreach (var area in _stickerBookHoverAreas)
		{
			area.Connect("mouse_entered", new Callable(this, nameof(OnMouseEnterStickerBook)));
			area.Connect("mouse_exited", new Callable(this, nameof(OnMouseExitStickerBook)));
		}

		_messageCard.Visible = false;
	}

	public override void _EnterTree()
	{
		// The event is static, so the handler is removed on exit to keep a freed shop from being
		// called.
		Sticker.StickerSold += OnStickerSold;
	}

	public override void _ExitTree()
	{
		Sticker.StickerSold -= OnStickerSold;
	}

	private void OnMouseEnterStickerBook()
	{
		_stickerBookHoverState++;
	}

	private void OnMouseExitStickerBook()
	{
		_stickerBookHoverState--;
	}

	private void OnShowSellArea()
	{
		StickerAnimationPlayer.Play("Shop_Sticker_Out_Animation");
	}

	private void OnHideSellArea()
	{
		StickerAnimationPlayer.Play("Shop_Sticker_In_Animation");
		StickerAnimationPlayer.Queue("Shop_Default_Animation");
	}

	public override void _Process(double delta)
	{
		// The weight 1 - e^(-20·delta) makes the easing independent of frame rate. At 60 fps,
		// delta ≈ 0.0167 gives about 0.28 of the remaining distance per frame.
		var targetOffset = _stickerBookIsSelected ? new Vector2(0, _stickerBookClickOffset) : Vector2.Zero;
		// The book tilts only while it is hovered and not selected.
		var targetRotation = !_stickerBookIsSelected && (StickerBook.IsHovered || _stickerBookHoverState > 0) ? Mathf.DegToRad(-2.5f) : 0f;

		_stickerBookAnimationRoot.Position = _stickerBookAnimationRoot.Position.Lerp(targetOffset, 1f - Mathf.Exp(-20f * (float)delta));
		_stickerBookAnimationRoot.Rotation = Mathf.LerpAngle(_stickerBookAnimationRoot.Rotation, targetRotation, 1f - Mathf.Exp(-20f * (float)delta));
	}

	public override void _Input(InputEvent @event)
	{
		// Any left press made while the book is hovered toggles its selection. The event is not
		// marked as handled.
		if (StickerBook.IsHovered || _stickerBookHoverState > 0)
		{
			if (@event is InputEventMouseButton mouseButtonEvent && mouseButtonEvent.Pressed)
			{
				if (mouseButtonEvent.ButtonIndex == MouseButton.Left)
				{
					OnStickerBookClicked();
				}
			}
		}
	}

	private void OnReroll()
	{
		// Rerolls are blocked while shelves are being rebuilt or animated.
		if (_initializingShelves)
		{
			return;
		}

		// If we don't have enough coins, then don't proceed
		if (RunInfo.Coins < _rerollPrice)
		{
			GD.Print("Player does not have enough coins to re roll store content");
			return;
		}

		_rerollUsed = true;

		// Subtract coins
		RunInfo.Coins -= _rerollPrice;
		CoinPurse.Coins = RunInfo.Coins;
		// After a reroll the button stays disabled, because the sale and purchase handlers check
		// _rerollUsed.
		Reroll.Disabled = true;
		RerollText.AddThemeColorOverride("default_color", _disableColor);

		MusicManager.PlaySound("Coin_Spend");
		// Passing true plays the out animation before the shelves are cleared.
		CoroutineRunner.Run(InitializeShelves(_poolId, _parameters, true));
	}

	public void InitializeEvent(string poolId, string[] parameters)
	{
		TopBar.Instance.OverrideStickerBookButton(OnStickerBookClicked);
		_stickerBagSizes = new[]
		{
			(GD.Load<PackedScene>("res://Art/UI/StickerBag_Tiny.tscn"), new Vector2I(150, 130)),
			(GD.Load<PackedScene>("res://Art/UI/StickerBag_Small.tscn"), new Vector2I(190, 150)),
			(GD.Load<PackedScene>("res://Art/UI/StickerBag_Medium.tscn"), new Vector2I(215, 210)),
			(GD.Load<PackedScene>("res://Art/UI/StickerBag_Big.tscn"), new Vector2I(int.MaxValue, int.MaxValue)),
		};
		// Node data is taken from the scene's placeholder book before that book may be freed. It
		// is then applied to the run's book.
		_stickerBookNodeData = this.StickerBook.CreateNodeData();
		StickerBook.Initialize();

		_poolId = poolId;
		_parameters = parameters;

		// int.Parse and bool.Parse throw on malformed parameters.
		_rerollPrice = int.Parse(_parameters[2]);
		_allowDuplicateContent = bool.Parse(_parameters[3]);
		_aStickerCanBeBoughtOnlyOnce = bool.Parse(_parameters[4]);

		CoinPurse.Coins = RunInfo.Coins;
		Reroll.Disabled = RunInfo.Coins < _rerollPrice;
		RerollText.Text = $"[center]{Utu.Tr("SHOP_BUTTON_REROLL")}\n{_rerollPrice}[img=center,center,45]res://Art/Textures/UI/Coin_Texture.png[/img][/center]";
		if (Reroll.Disabled)
		{
			RerollText.AddThemeColorOverride("default_color", _disableColor);
		}

		// The run's sticker book replaces the placeholder, so the book's contents carry over
		// between events.
		var previousStickerBook = RunInfo.StickerBook;
		if (this.StickerBook != null && this.StickerBook != previousStickerBook)
		{
			this.StickerBook.QueueFree();
		}

		previousStickerBook.SetNodeData(_stickerBookNodeData);
		previousStickerBook.Initialize();
		this.StickerBook = previousStickerBook;
		CoroutineRunner.Run(InitializeShelves(poolId, parameters, false));

		if (!TutorialRunner.HasCompletedCheckpoint("Shop-1"))
		{
			TutorialRunner.Running = true;
		}
		CoroutineRunner.Enqueue(TutorialRunner.TryRun("Shop-1", this));
		CoroutineRunner.Enqueue(TutorialRunner.TryRun("Shop-2", this, () => TutorialRunner.Running = false));
	}

	private void OnStickerBookClicked()
	{
		_stickerBookIsSelected = !_stickerBookIsSelected;
	}

	private IEnumerator InitializeShelves(string poolId, string[] parameters, bool hideStickers)
	{
		_initializingShelves = true;

		if (hideStickers)
		{
			StickerAnimationPlayer.Play("Shop_Sticker_Out_Animation");
			// IsInstanceValid stops the wait if the player node is freed during the animation.
			while (IsInstanceValid(StickerAnimationPlayer) && StickerAnimationPlayer.IsPlaying())
			{
				yield return null;
			}
		}

		foreach (var stickerContainer in StickerContainers)
		{
			// Children are removed back to front so the indices of the remaining children stay
			// valid.
			for (var i = stickerContainer.GetChildCount() - 1; i >= 0; i--)
			{
				var child = stickerContainer.GetChild(i);
				stickerContainer.RemoveChild(child);
				child.QueueFree();
			}

			stickerContainer.GetParent<Control>().Visible = false;
		}

		var pool = GameDb.RewardPoolRepository.GetRewardPool(poolId);

		var minCount = int.Parse(parameters[0]);
		// The maximum is capped one below the container count. For example, with 5 containers and
		// a parameter of 8, the draw is RandiRange(min, 4), which includes both ends.
		var maxCount = Mathf.Min(StickerContainers.Length - 1, int.Parse(parameters[1]));
		var count = RunInfo.RNG.RandiRange(minCount, maxCount);

		var idSet = new System.Collections.Generic.HashSet<string>();
		var entries = new RewardPoolRepository.RewardPoolRepositoryEntry[count];

		for (var i = 0; i < count; i++)
		{
			// Unless duplicates are allowed, every entry Id drawn so far is excluded. If the pool
			// runs out, the method throws.
			if (!pool.TryGetRandom(null, _allowDuplicateContent ? null : idSet.ToArray(), out var entry))
			{
				throw new Exception("Failed to get reward");
			}

			if (entry.RewardTypeId != RewardTypes.Sticker)
			{
				throw new NotImplementedException($"RewardTypeId '{entry.RewardTypeId}' (RewardId: {entry.RewardId}. PoolId: '{entry.RewardPoolId}') is not supported by shop");
			}

			idSet.Add(entry.Id);
			entries[i] = entry;
		}

		for (var i = 0; i < Mathf.Min(StickerContainers.Length, entries.Length); i++)
		{
			var entry = entries[i];
			var stickerContainer = StickerContainers[i];
			// Stickers are created with duplicate mode on only when they are not limited to a
			// single purchase.
			var stickerBag = CreateStickerBag(entry.RewardId, entry.RollStickerEffect(), true, !_aStickerCanBeBoughtOnlyOnce);
			stickerContainer.AddChild(stickerBag);
			stickerContainer.GetParent<Control>().Visible = true;
		}

		StickerAnimationPlayer.Play("Shop_Sticker_In_Animation");
		StickerAnimationPlayer.Queue("Shop_Default_Animation");
		// Waits until the in animation ends or the queued default animation takes over.
		while (StickerAnimationPlayer.IsPlaying() && StickerAnimationPlayer.CurrentAnimation == "Shop_Sticker_In_Animation")
		{
			yield return null;
		}

		_initializingShelves = false;
	}

	private StickerBag CreateStickerBag(string stickerId, Sticker.Effect stickerEffect, bool editMode, bool duplicateMode)
	{
		var tex = GameDb.StickerRepository.GetTexture(stickerId);
		// A sticker with no texture is treated as size zero and gets the first, smallest bag.
		var stickerBagScene = tex != null ? GetStickerPackScene(tex.GetSize()) : GetStickerPackScene(new Vector2(0f, 0f));
		var result = stickerBagScene.Instantiate<StickerBag>();
		
		result.Initialize(stickerId, stickerEffect, editMode, duplicateMode);

		result.StartHover += OnStartHoverShopSticker;
		result.StartDrag += OnStartDragShopSticker;
		result.StopDrag += OnStopDragShopSticker;
		result.StickerPurchased += OnShopStickerPurchased;
		return result;
	}

	private void OnStartHoverShopSticker()
	{
		if (!_isDraggingSticker)
		{
			MusicManager.PlaySound("Shop_Sticker_Hover");
		}
	}

	private void OnStickerSold(Sticker sticker)
	{
		CoinPurse.Coins = RunInfo.Coins;
		if (_rerollUsed)
		{
			return;
		}

		// Once the reroll has been used, a sale never re-enables the button.
		Reroll.Disabled = RunInfo.Coins < _rerollPrice;
		if (Reroll.Disabled)
		{
			RerollText.AddThemeColorOverride("default_color", _disableColor);
		}
		else
		{
			RerollText.AddThemeColorOverride("default_color", Colors.White);
		}
	}

	private void OnStartDragShopSticker()
	{
		_wasStickerBookSelected = _stickerBookIsSelected;
		_stickerBookIsSelected = true;
		_isDraggingSticker = true;
	}

	private void OnStopDragShopSticker()
	{
		_stickerBookIsSelected = _wasStickerBookSelected;
		_isDraggingSticker = false;
	}

	private void OnShopStickerPurchased()
	{
		CoinPurse.Coins = RunInfo.Coins;
		// A purchase only ever disables the button and never restores the white text.
		Reroll.Disabled = _rerollUsed || RunInfo.Coins < _rerollPrice;
		if (Reroll.Disabled)
		{
			RerollText.AddThemeColorOverride("default_color", _disableColor);
		}
		// After any purchase, the back button text switches to the "that's all" wording.
		BackButtonTextReference.Text = Utu.Tr("SHOP_BUTTON_NOTHANKS_THATSALL");
	}
	
	private PackedScene GetStickerPackScene(Vector2 contentSize)
	{
		for (var i = 0; i < _stickerBagSizes.Length; i++)
		{
			var (scene, size) = _stickerBagSizes[i];
			// Example: a 200×140 texture fails Tiny (150 wide) and Small (190 wide), then fits
			// Medium (215×210).
			if (size.X >= contentSize.X && size.Y >= contentSize.Y)
			{
				return scene;
			}
		}

		return _stickerBagSizes.Last().Scene;
	}

	private void OnEventCompleted()
	{
		// The tutorial flag is cleared before the event completes, in case leaving the shop cut
		// the tutorial short.
		TutorialRunner.Running = false;
		EventCompleted?.Invoke();
	}
}
