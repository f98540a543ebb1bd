/*
 * Runs a sticker-upgrade event: it shows the player a random set of effect-less stickers from
 * their cards, and on a click rolls whether the chosen one gets the configured effect or becomes
 * Worn. InitializeEvent reads the parameters, and RunEvent fills the selection with display copies
 * and queues the tutorial. A left click on a copy sets _pressedUpgrade, moves the copy into the
 * upgrade container and starts UpgradeSticker. UpgradeSticker changes the original sticker on its
 * card, plays the animation, shows the reward overlay and raises EventCompleted. _stickerSelection
 * links each copy back to its original, and _pressedUpgrade locks out further picks, hover
 * highlights and cancel.
 */
using Godot;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

public partial class StickerUpgrade : Control, IEvent, IView
{
	private bool _hasInput = false;
	
	private int _stickerCount;
	[Export] private Godot.Collections.Array<Control> _stickerSpots;
	[Export] private RewardOverlay _rewardOverlay;
	[Export] private Control _upgradeContainer;
	[Export] private Control _upgradedContainer;
	[Export] private RichTextLabel _warningTitle;
	[Export] private RichTextLabel _warningInfo;
	[Export] private TextureRect _wrapTexture;
	[Export] private BaseButton _cancelButton;
	[Export] private AnimationPlayer _animationPlayer;
	
	[Export] private Godot.Collections.Array<CompressedTexture2D> _stickerCoatTextures;
	
	/// <summary>
	/// Keys are the display copies. Values hold the original sticker on the card (Item1), the spot
	/// the copy was placed in (Item2) and the owning card (Item3).
	/// </summary>
	private Dictionary<Sticker, (Sticker, Control, Card)> _stickerSelection;
	private Sticker _selectedSticker;
	private Sticker.Effect _upgradeEffect;
	/// <summary>
	/// Percentage from 0 to 100. The roll in UpgradeSticker must exceed it to succeed: with 25,
	/// rolls 1–25 give Worn and 26–100 succeed. With 0 every roll succeeds and the "guaranteed"
	/// texts are shown.
	/// </summary>
	private int _wornChance;
	
	/// <summary>
	/// Set once a sticker is clicked. From then on, clicks, hover highlights and the cancel button
	/// are ignored.
	/// </summary>
	private bool _pressedUpgrade;
	
	public event Action EventCompleted;
	
	public override void _Input(InputEvent @event)
	{
		// Any left click outside the pause menu advances the dialogue.
		if (@event is InputEventMouseButton { Pressed: true, ButtonIndex: MouseButton.Left } && !PauseMenu.IsPauseMenuOpen)
		{
			DialogueRunner.Advance();
		}
	}
	
	public void Skip()
	{
		EndEvent();
	}
	
	/// <summary>
	/// Expects parameters[0] as the number of stickers to offer, [1] as the worn chance and [2] as
	/// an effect name parsed case-insensitively. int.Parse and Enum.Parse throw if a value is
	/// missing or malformed.
	/// </summary>
	public void InitializeEvent(string poolId, string[] parameters)
	{
		_stickerSelection = new Dictionary<Sticker, (Sticker, Control, Card)>();
		_stickerCount = int.Parse(parameters[0]);
		_wornChance = int.Parse(parameters[1]);
		_warningTitle.Text = _wornChance != 0 ? Utu.Tr("STICKERUPGRADE_WARNING", _wornChance) : Utu.Tr("STICKERUPGRADE_WARNING_QUARANTEED");
		_warningInfo.Text = _wornChance != 0 ? Utu.Tr("STICKERUPGRADE_WARNING_INFO", _wornChance) : Utu.Tr("STICKERUPGRADE_WARNING_QUARANTEED_INFO");
		_upgradeEffect = (Sticker.Effect)Enum.Parse(typeof(Sticker.Effect), parameters[2], true);
		// Holographic uses the first coat texture and every other effect uses the second, so at
		// least two textures must be exported.
		_wrapTexture.Texture = _upgradeEffect == Sticker.Effect.Holographic ? _stickerCoatTextures[0] : _stickerCoatTextures[1];
		
		// The handler is added on every InitializeEvent call, and it ends the event only if no
		// sticker has been picked yet.
		_cancelButton.Pressed += () =>
		{
			if (!_pressedUpgrade)
				EndEvent();
		};
		
		CoroutineRunner.Run(RunEvent(poolId, parameters));
	}

	private IEnumerator RunEvent(string poolId, string[] parameters)
	{
		_rewardOverlay.Visible = false;
		RandomizeStickerSelection();

		// The three tutorial steps are enqueued in order, and only while the first checkpoint is
		// incomplete.
		if (!TutorialRunner.HasCompletedCheckpoint("StickerUpgrade-1"))
		{
			TutorialRunner.Running = true;
			
			CoroutineRunner.Enqueue(TutorialRunner.TryRun("StickerUpgrade-1", this));
			CoroutineRunner.Enqueue(TutorialRunner.TryRun("StickerUpgrade-2", this));
			CoroutineRunner.Enqueue(TutorialRunner.TryRun("StickerUpgrade-3", this));
		}
		yield break;
	}
	
	private void RandomizeStickerSelection()
	{
		var stickers = GetPlainStickers();
		// Picks without replacement. Removing the drawn index keeps any sticker from being offered
		// twice, and _stickerSpots needs at least _stickerCount entries.
		for (var i = 0; i < _stickerCount; i ++)
		{
			var idx = RunInfo.RNG.RandiRange(0, stickers.Count - 1);
			var (card, sticker) = stickers[idx];
			InitializeStickerSelection(sticker, card);
			stickers.RemoveAt(idx);
		}
	}

	/// <summary>
	/// Flattens every player card's stickers whose effect is None into (card, sticker) pairs.
	/// </summary>
	public static List<(Card card, Sticker sticker)> GetPlainStickers() =>
		RunInfo.PlayerCards.SelectMany(card => card.GetAllStickers().Where(sticker => sticker.StickerEffect == Sticker.Effect.None).Select(sticker => (card, sticker))).ToList();
	
	private void InitializeStickerSelection(Sticker original, Card card)
	{
		// This is a separate display copy. The card's own sticker stays untouched until
		// ApplyUpgrade.
		var sticker = Card.CachedStickerScene.Instantiate<Sticker>();

		var highlightScn = GD.Load<PackedScene>("res://Art/VFX/VFX_Reward_Highlight.tscn");
		var highlightInstance = highlightScn.Instantiate<Control>();
		highlightInstance.Visible = false;
		highlightInstance.MouseFilter = Control.MouseFilterEnum.Ignore;
		sticker.EventHoverStart += () => { if (_pressedUpgrade) return; highlightInstance.Visible = true;  };
		sticker.EventHoverStop += () => { highlightInstance.Visible = false; };
		
		sticker.Initialize(original.StickerId, original.StickerEffect);
		var resource = GameDb.StickerRepository.CreateResource((StringName)original.StickerId, _upgradeEffect);
		
		var tooltip = sticker.Texture as StickerTooltip;
		// The upgraded preview uses quantity 2 for Holographic and 1 otherwise, while the original
		// side uses the sticker's own quantity.
		var quantity = _upgradeEffect == Sticker.Effect.Holographic ? 2 : 1;
		var keywords = new List<string>(original.Resource.GetKeywords(original.GetQuantity));
		switch (_upgradeEffect)
		{
			case Sticker.Effect.Gold: keywords.Add("GOLD_STICKER"); break;
			case Sticker.Effect.Holographic: keywords.Add("HOLO_STICKER");break;
			case Sticker.Effect.Worn: keywords.Add("WORN_STICKER");break;
		}
		
		var originalKeywords = original.Resource.GetKeywords(original.GetQuantity);
		var upgradeData = new StickerTooltip.UpgradeDataObject()
		{
			Original = new StickerTooltip.DataObject()
			{
				Label = original.Resource.GetDescription(original.GetQuantity),
				TypeLabel = original.Resource.GetTypeLabel(original.GetQuantity),
				StickerIcon = original.Resource.GetStickerIconLabel(original.GetQuantity),
				IsHolo = original.StickerEffect == Sticker.Effect.Holographic,
				IsGold = original.StickerEffect == Sticker.Effect.Gold,
				SubLabel = original.Resource.GetCardSubDescription(original.GetQuantity),
				SubLabelType = original.Resource.GetSubLabelType(original.GetQuantity),
				StickerLabel = original.Resource.GetStickerLabel(original.GetQuantity),
				StickerTypeLabel = original.Resource.GetStickerTypeLabel(original.GetQuantity),
				IsStickerHolo = original.Resource.GetStickerHoloCount(original.GetQuantity, original.StickerEffect == Sticker.Effect.Holographic ? 1 : 0, original.StickerEffect == Sticker.Effect.Gold ? 1 : 0) > 0,
				IsStickerGold = original.Resource.GetStickerGoldCount(original.GetQuantity, original.StickerEffect == Sticker.Effect.Holographic ? 1 : 0, original.StickerEffect == Sticker.Effect.Gold ? 1 : 0) > 0,
				StickerSubLabel = original.Resource.GetStickerSubLabel(original.GetQuantity),
				StickerSubLabelType = original.Resource.GetStickerSubLabelType(original.GetQuantity),
				Keywords = originalKeywords,
				IsFree = original.Resource.CandyCost <= 0,
			},
			Upgraded = new StickerTooltip.DataObject()
			{
				Label = resource.GetDescription(quantity),
				TypeLabel = resource.GetTypeLabel(quantity),
				StickerIcon = resource.GetStickerIconLabel(quantity),
				IsHolo = _upgradeEffect == Sticker.Effect.Holographic,
				IsGold = _upgradeEffect == Sticker.Effect.Gold,
				SubLabel = resource.GetCardSubDescription(quantity),
				SubLabelType = resource.GetSubLabelType(quantity),
				StickerLabel = resource.GetStickerLabel(quantity),
				StickerTypeLabel = resource.GetStickerTypeLabel(quantity),
				IsStickerHolo = resource.GetStickerHoloCount(quantity, _upgradeEffect == Sticker.Effect.Holographic ? 1 : 0, _upgradeEffect == Sticker.Effect.Gold ? 1 : 0) > 0,
				IsStickerGold = resource.GetStickerGoldCount(quantity, _upgradeEffect == Sticker.Effect.Holographic ? 1 : 0, _upgradeEffect == Sticker.Effect.Gold ? 1 : 0) > 0,
				StickerSubLabel = resource.GetStickerSubLabel(quantity),
				StickerSubLabelType = resource.GetStickerSubLabelType(quantity),
				Keywords = keywords.Where(keyword => !originalKeywords.Contains(keyword)).ToArray(),
				IsFree = resource.CandyCost <= 0,
			},
		};
		// Both the before and after data are serialized to JSON and stored as the tooltip text.
		sticker.Texture.TooltipText = JsonSerializer.Serialize(upgradeData);
		tooltip.UseUpgradeScene = true;
		sticker.IsOwnedByPlayer = true;
		sticker.SetEditMode(false);
		
		// The lambda is wrapped in a ProxyAction so it can be connected to the gui_input signal
		// through a Callable. The Stop filter lets the texture receive the clicks.
		var stickerProxyAction = new RewardScreen.ProxyAction(evt => OnStickerInput(evt, sticker), sticker);
		sticker.Texture.Connect("gui_input", new Callable(stickerProxyAction, "Invoke"));
		
		sticker.Texture.MouseFilter = MouseFilterEnum.Stop;
		// The spot index equals the number of stickers already placed, so the nth sticker goes
		// into _stickerSpots[n].
		var spot = _stickerSpots[_stickerSelection.Count];

		var vfxSpot = new Control();
		
		spot.AddChild(vfxSpot);
		
		vfxSpot.AddChild(highlightInstance);
		
		spot.AddChild(sticker);
		spot.GetParent<Control>().Visible = true;
		
		spot.CustomMinimumSize = sticker.Size;
		
		var minSize = sticker.Texture.Texture.GetSize();
		// The full-rect preset followed by zeroed anchors pins the sticker to the top-left at its
		// texture size. The pivot is centered at half that size.
		sticker.SetAnchorsPreset(LayoutPreset.FullRect);
		sticker.AnchorBottom = 0;
		sticker.AnchorTop = 0;
		sticker.AnchorLeft = 0;
		sticker.AnchorRight = 0;
		sticker.CustomMinimumSize = minSize;
		sticker.Size = minSize;
		sticker.PivotOffset = minSize / 2;
		
		_stickerSelection.Add(sticker, (original, spot, card));
	}

	private void OnStickerInput(InputEvent @event, Sticker sticker)
	{
		// Only the first left click counts. Later clicks on any copy return here.
		if (_pressedUpgrade) return;
		if (@event is InputEventMouseButton { Pressed: true, ButtonIndex: MouseButton.Left })
		{
			_pressedUpgrade = true;
			SetStickerToContainer(sticker, _upgradeContainer);
			_selectedSticker = sticker;
			CoroutineRunner.Run(UpgradeSticker());
		}
	}
	
	private IEnumerator UpgradeSticker()
	{
		if (_selectedSticker == null)
		{
			yield break;
		}
		
		_pressedUpgrade = true;
		
		// RandiRange includes both ends, so a roll of exactly _wornChance gives Worn.
		var success = RunInfo.RNG.RandiRange(1, 100) > _wornChance;
		var effect = success ? _upgradeEffect : Sticker.Effect.Worn;
		
		ApplyUpgrade(effect);
		
		_animationPlayer.Play("StickerUpgrade_Upgrade_Animation");
		
		var stickerGoingIn = true;
		// Polled every frame. The first frame the animation makes _upgradedContainer visible, the
		// copy is re-initialized with the rolled effect and moved there; stickerGoingIn keeps this
		// from happening twice.
		while (_animationPlayer.IsPlaying())
		{
			
			if (_upgradedContainer.Visible && stickerGoingIn)
			{
				stickerGoingIn = false;
				_selectedSticker.Initialize(_selectedSticker.StickerId, effect);
				((_selectedSticker.Texture as StickerTooltip)!).UseUpgradeScene = false;
				SetStickerToContainer(_selectedSticker, _upgradedContainer);
			}
			
			yield return null;
		}
		
		yield return new WaitForSeconds(0.5f, true);
		
		_rewardOverlay.Visible = true;
		_rewardOverlay.SetAnimationsForStickerUpgrade(success);
		// Waits for the overlay's reward coroutine before hiding it and ending the event.
		yield return _rewardOverlay.GainRewards(_selectedSticker.StickerId, RewardTypes.Sticker, effect, false);
		_rewardOverlay.Visible = false;
		EndEvent();
	}

	private void EndEvent()
	{
		TutorialRunner.Running = false;
		EventCompleted?.Invoke();
	}
	
	private void ApplyUpgrade(Sticker.Effect effect)
	{
		// Upgrades the original sticker (Item1) on its card (Item3), not the display copy that was
		// clicked.
		Upgrade(_stickerSelection[_selectedSticker].Item3, _stickerSelection[_selectedSticker].Item1, effect);
	}

	public static void Upgrade(Card card, Sticker toUpgrade, Sticker.Effect effect)
	{
		toUpgrade.Initialize(toUpgrade.StickerId, effect);
		// Refreshing is enabled only around this RefreshCardEffects call and switched off again
		// right after.
		card.AllowRefreshing = true;
		card.RefreshCardEffects(null);
		card.AllowRefreshing = false;
	}

	private void SetStickerToContainer(Sticker sticker, Control container)
	{
		if (sticker == null)
		{
			return;
		}
		// The sticker is first brought back to its own spot and its layout reset there. It is then
		// moved into the target container, which is resized to the sticker's size.
		var spot = _stickerSelection[sticker].Item2;
		sticker.Reparent(spot);
		
		var minSize = sticker.Texture.Texture.GetSize();
		sticker.GlobalPosition = spot.GlobalPosition;
		
		
		sticker.SetAnchorsPreset(LayoutPreset.FullRect);
		sticker.AnchorBottom = 0;
		sticker.AnchorTop = 0;
		sticker.AnchorLeft = 0;
		sticker.AnchorRight = 0;
		sticker.CustomMinimumSize = minSize;
		sticker.Size = minSize;
		sticker.PivotOffset = minSize / 2;
		
		sticker.Reparent(container);
		sticker.GlobalPosition = container.GlobalPosition;
		container.CustomMinimumSize = sticker.Size;
	}
}
