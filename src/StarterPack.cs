/*
 * Shows one starter pack as a hoverable, clickable panel. Initialize empties the item and card
 * containers, looks up the pack's data, places its item and one card per card container from the
 * pack's deck, then shows week-completion crowns for each difficulty. _Ready hooks up mouse enter
 * and exit and the difficulty buttons, locking Hard until an achievement is completed. Each frame
 * _Process eases the animation root toward a hover or rest pose, and a left-button release while
 * hovered raises Pressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using Godot.Collections;

[Tool]
public partial class StarterPack : Control
{
	public event Action? Pressed;

	public string PackId { get; private set; } = null!;
	public string? DeckId { get; private set; } = null!;
	public bool IsHovered
	{
		// Counts as hovered when the pointer is over this control or over any of its cards, so
		// moving onto a card keeps the hover pose.
		get => _isHovered || _cards.Any(c => c.IsHovered);
		private set => _isHovered = value;
	}


	[Export] private Vector2 _hoverOffset;
	[Export] private Vector2 _hoverScale;
	[Export] private float _hoverRotationOffset;
	
	[Export] private Control _animationRoot;
	
	[Export] private Control _itemContainer;
	[Export] private Array<Control> _cardContainers;

	[Export] private RichTextLabel _descriptionText;
	[Export] private RichTextLabel _row1Text;
	[Export] private RichTextLabel _row2Text;
	[Export] private RichTextLabel _row3Text;
	[Export] private RichTextLabel _row4Text;	

	[Export] private Control _relaxedSelected;
	[Export] private Control _relaxedUnselected;
	[Export] private BaseButton _relaxed;
	[Export] private Array<Control> _relaxedCrowns;

	[Export] private Control _normalSelected;
	[Export] private Control _normalUnselected;
	[Export] private BaseButton _normal;
	[Export] private Array<Control> _normalCrowns;

	[Export] private Control _hardSelected;
	[Export] private Control _hardUnselected;
	[Export] private BaseButton _hard;
	[Export] private Array<Control> _hardCrowns;
	[Export] private Control _hardButtonRoot;
	[Export] private Control _hardLockedRoot;
	[Export] private Button _hardLocked;


	private List<Card> _cards = null!;
	private Vector2 _startScale;
	private Vector2 _startPosition;
	private float _startRotation;
	private bool _isHovered;


	public override void _Ready()
	{
		if (Engine.IsEditorHint())
			return;
		
		// Either _Ready or Initialize may run first, so both create the list if it is missing.
		if (_cards == null! )
			_cards =new List<Card>();
		
		Connect("mouse_entered", new Callable(this, nameof(OnMouseEntered)));
		Connect("mouse_exited", new Callable(this, nameof(OnMouseExited)));

		// Rest pose is origin, unit scale and no rotation; _Process moves back toward it when not
		// hovered.
		_startPosition = Vector2.Zero;
		_startScale = Vector2.One;
		_startRotation = 0;
		
		// The difficulty controls are optional: with _relaxed unassigned this whole block is
		// skipped, and when it is assigned the Hard and Normal fields are used without null
		// checks.
		if (_relaxed != null)
		{
			var hardModeUnlocked = Achievement.WinWeek3Normal.IsCompleted();
			_hard.Disabled = !hardModeUnlocked;
			_hardButtonRoot.Visible = hardModeUnlocked;
			_hardLockedRoot.Visible = !hardModeUnlocked;
			_hardLocked.Disabled = hardModeUnlocked;
			
			var tooltip = new StickerTooltip.DataObject {
				Label = Utu.Tr("GOAL_ORIENTED_REQUIREMENT", Utu.Tr($"ACH_{Achievement.WinWeek3Normal.Name}_TITLE")),
				SubLabel = Utu.Tr($"ACH_{Achievement.WinWeek3Normal.Name}_DESC"),
			};
			// The tooltip text holds the serialized DataObject as JSON rather than plain text.
			_hardLocked.TooltipText = System.Text.Json.JsonSerializer.Serialize(tooltip);
			
			_relaxed.Pressed += () => SetDifficulty(DifficultyLevel.Relaxed);
			_normal.Pressed += () => SetDifficulty(DifficultyLevel.Normal);
			_hard.Pressed += () => SetDifficulty(DifficultyLevel.Hard);
			// Applies the saved difficulty; since SetDifficulty checks the lock again, a saved
			// Hard without the achievement becomes Normal and that is saved back.
			SetDifficulty(GameSettings.Instance.DifficultyLevel);
		}
	}
	
	private void SetCrowns()
	{
		// At most one crown per difficulty is visible, the one at index completion minus one:
		// completion 2 shows index 1, completion 0 shows none.
		for (var i = 0; i < _relaxedCrowns.Count; i++)
			_relaxedCrowns[i].Visible = (i + 1) == CompletionSaveData.GetWeekCompletion(PackId, DifficultyLevel.Relaxed);

		for (var i = 0; i < _normalCrowns.Count; i++)
			_normalCrowns[i].Visible = (i + 1) == CompletionSaveData.GetWeekCompletion(PackId, DifficultyLevel.Normal);

		for (var i = 0; i < _hardCrowns.Count; i++)
			_hardCrowns[i].Visible = (i + 1) == CompletionSaveData.GetWeekCompletion(PackId, DifficultyLevel.Hard);
	}
	
	private void SetDifficulty(DifficultyLevel difficulty)
	{
		// Checked on every call, so any caller, including the startup call, cannot select Hard
		// while it is locked.
		var hardAvailable = Achievement.WinWeek3Normal.IsCompleted();
		if (difficulty == DifficultyLevel.Hard && !hardAvailable)
			difficulty = DifficultyLevel.Normal;
		
		GD.Print($"Set difficulty to '{difficulty}'");
		RunInfo.DifficultyLevel = difficulty;
		_relaxedSelected.Visible = difficulty == DifficultyLevel.Relaxed;
		_normalSelected.Visible = difficulty == DifficultyLevel.Normal;
		_hardSelected.Visible = difficulty == DifficultyLevel.Hard;
		_relaxedUnselected.Visible = difficulty != DifficultyLevel.Relaxed;
		_normalUnselected.Visible = difficulty != DifficultyLevel.Normal;
		_hardUnselected.Visible = difficulty != DifficultyLevel.Hard;
		
		// Settings are written only when the value changes.
		if (GameSettings.Instance.DifficultyLevel != difficulty)
		{
			GameSettings.Instance.DifficultyLevel = difficulty;
			GameSettings.Instance.Save();
		}
	}

	public override void _Process(double delta)
	{
		if (Engine.IsEditorHint())
			return;
		
		var targetAnimationPosition = IsHovered ? _startPosition + _hoverOffset : _startPosition;
		var targetAnimationScale = IsHovered ? _startScale * _hoverScale : _startScale;
		var targetAnimationRotation = IsHovered ? _startRotation + Mathf.DegToRad(_hoverRotationOffset) : _startRotation;

		// Frame-rate independent smoothing: at 60 fps delta is about 0.0167, so t is 1 - e^-0.33,
		// about 0.28, and each frame closes roughly 28% of the remaining gap.
		var t = Mathf.Clamp(1.0f - Mathf.Exp(-20.0f * (float)delta), 0, 1);
		
		_animationRoot.Position = _animationRoot.Position.Lerp(targetAnimationPosition, t);
		_animationRoot.Scale = _animationRoot.Scale.Lerp(targetAnimationScale, t);
		// LerpAngle turns the shorter way around the circle.
		_animationRoot.Rotation = Mathf.LerpAngle(_animationRoot.Rotation, targetAnimationRotation, t);
	}

	private void OnMouseEntered()
	{
		MusicManager.PlaySound("UI_starterpack_selecteddeck_hover");
		IsHovered = true;
	}
	
	private void OnMouseExited()
	{
		MusicManager.PlaySound("UI_starterpack_selecteddeck_unhover");

		IsHovered = false;
	}

	public override void _Input(InputEvent @event)
	{
		if (Engine.IsEditorHint())
			return;
		
		if (IsHovered)
		{
			// Acts on release, not press, and marks the input handled so other nodes do not react
			// to the same release.
			if (@event is InputEventMouseButton { Pressed: false, ButtonIndex: MouseButton.Left })
			{
				MusicManager.PlaySound("UI_Press");
				GetViewport()?.SetInputAsHandled();
				Pressed?.Invoke();
			}
		}
	}

	public void Initialize(string starterPackId)
	{
		if (_cards == null! )
			_cards =new List<Card>();
		
		// ToList takes a snapshot so removal does not disturb the enumeration; RemoveChild
		// detaches the nodes without freeing them.
		foreach (var child in _itemContainer.GetChildren(false).ToList())
			_itemContainer.RemoveChild(child);
		
		foreach (var cardContainer in _cardContainers)
		{
			foreach (var child in cardContainer.GetChildren(false).ToList())
				cardContainer.RemoveChild(child);
		}
		
		PackId = starterPackId;

		var starterPack = GameDb.StarterPackRepository.GetStarterPackData(starterPackId);
		
		if (_descriptionText != null!)
		{
			_descriptionText.Text = Utu.Tr(starterPack.DescriptionText);
			_row1Text.Text = string.Empty;
			_row2Text.Text = string.Empty;
			_row3Text.Text = string.Empty;
			_row4Text.Text = string.Empty;
		}
		
		var item = GameDb.ItemsRepository.CreateItem(starterPack.ItemId);
		_itemContainer.AddChild(item);
		item.Scale = Vector2.One * 0.8f;
		item.Position = Vector2.Zero;
		item.Rotation = 0;

		var deck = GameDb.DeckRepository.GetDeck(starterPack.DeckId);
		DeckId = deck.Id;
		// Container i gets deck.Cards[i], so the deck needs at least as many cards as there are
		// containers.
		for (var i = 0; i < _cardContainers.Count; i++)
		{
			var cardContainer = _cardContainers[i];
			var cardData = deck.Cards[i];
			var card = CardFactory.Create(cardData.CardBaseId, cardData.Stickers);
			cardContainer.AddChild(card);
			// Cards are display-only here and take no input of their own.
			card.SetInputEnabled(false);
			_cards.Add(card);
		}
		
		// Crowns are looked up by PackId, which must be set first, as it is above.
		SetCrowns();
	}
}
