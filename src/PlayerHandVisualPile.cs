/*
 * Shows a hand's card count as a count-over-limit label, animates toward a hover pose while the
 * pointer is over the animation root, and on left-button release can open a pile view of the
 * hand's cards. _Ready wires the hand's add and remove events and the hover signals, _Process
 * eases the transform each frame, and SetGameReference must be called before OpenView so the view
 * gets a game.
 */
using Godot;
using System;
using System.Linq;

public partial class PlayerHandVisualPile : Control {

	[Export]
	public Hand PlayerHand;
	[Export]
	public bool AllowToSee;
	[Export]
	public string TitleText;
	[Export]
	public OutLineLabel Label;
	public bool IsHovered { get; private set; }
	[Export]
	Vector2 _hoverOffset;
	[Export]
	Vector2 _hoverScale;
	[Export]
	float _hoverRotationOffset;
	[Export]
	Control _animationRoot;

	Vector2 _startScale;
	Vector2 _startPosition;
	float _startRotation;

	Game _game;

	public override void _Ready() {
		// Prevents being ran inside the editor when opening the scene
		if (Engine.IsEditorHint()) return;

		// Adding and removing share one handler because either change only needs the label
		// recounted.
		PlayerHand.CardAdded += OnDeckChanged;
		PlayerHand.CardRemoved += OnDeckChanged;
		UpdateLabel();

		_animationRoot.Connect("mouse_entered", new Callable(this, nameof(OnMouseEntered)));
		_animationRoot.Connect("mouse_exited", new Callable(this, nameof(OnMouseExited)));

		// The rest pose is fixed at identity rather than read from the node, so hover targets are
		// offsets from an untransformed root.
		_startPosition = Vector2.Zero;
		_startScale = Vector2.One;
		_startRotation = 0.0f;

		_animationRoot.TooltipText = TitleText;
		if (AllowToSee) _animationRoot.TooltipText += "\n(" + Utu.Tr("GAME_CARDPILE_TOOLTIP") + ")";
	}

	public override void _Input(InputEvent @event) {
		if (IsHovered) {
			// Acting on release, not press, means one sound per click; the sound plays even when
			// viewing is not allowed.
			if (@event is InputEventMouseButton mouseEvent && !mouseEvent.Pressed) {
				if (mouseEvent.ButtonIndex == MouseButton.Left) {
					MusicManager.PlaySound("UI_Press");
					if (AllowToSee) {
						OpenView();
					}
				}
			}
		}
	}

	public void SetGameReference(Game game) {
		this._game = game;
	}

	public void OpenView() {
		var cardsPileScene = GD.Load<PackedScene>("res://Core/CardPileView/CardPileView.tscn");

		var cardPileViewInstance = cardsPileScene.Instantiate<CardPileView>();
		var rootNode = GetTree().Root;
		rootNode.AddChild(cardPileViewInstance);

		// Initialize with cards and callback
		cardPileViewInstance.Initialize(_game, PlayerHand.Cards, TitleText, () => {
			// Removing before QueueFree takes the view out of the tree at once, since QueueFree
			// only frees it at frame end.
			rootNode.RemoveChild(cardPileViewInstance);
			cardPileViewInstance.QueueFree();
		});
	}

	public override void _Process(double delta) {
		// Prevents being ran inside the editor when opening the scene
		if (Engine.IsEditorHint()) return;

		// Calculate target position and scale
		Vector2 targetPosition = IsHovered ? _startPosition + _hoverOffset : _startPosition;
		Vector2 targetScale = IsHovered ? _startScale * _hoverScale : _startScale;
		float targetRotation = IsHovered ? _startRotation + Mathf.DegToRad(_hoverRotationOffset) : _startRotation;

		// Smooth interpolation factor
		float t = Mathf.Clamp(1 - Mathf.Exp(-20 * (float)delta), 0, 1); // Exponential smoothing

		// Interpolate position, scale, and rotation
		_animationRoot.Position = _animationRoot.Position.Lerp(targetPosition, t);
		// Each frame closes fraction t of the remaining gap; at 60 fps t = 1 − e^(−0.333) ≈ 0.28.
		_animationRoot.Scale = _animationRoot.Scale.Lerp(targetScale, t);
		_animationRoot.Rotation = Mathf.LerpAngle(_animationRoot.Rotation, targetRotation, t);
	}

	void OnMouseEntered() {
		MusicManager.PlaySound("UI_combatscene_deckbutton_hover");
		IsHovered = true;
	}

	void OnMouseExited() {
		MusicManager.PlaySound("UI_combatscene_deckbutton_unhover");
		IsHovered = false;
	}

	void OnDeckChanged(Card c) {
		UpdateLabel();
	}

	private void UpdateLabel() {
		// With three cards and a limit of ten this reads "3/10".
		Label.Text = $"{PlayerHand.Cards.Count().ToString()}/{RunInfo.MaxHandSize}";
	}
}
