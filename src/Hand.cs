/*
 * Lays out a hand of cards every frame and eases each card's position, scale and rotation toward
 * its target. When the hand holds at most _normalViewMaxCards cards it uses one arc fan; with more
 * it uses a deck view, where a scroll bar picks which cards form the middle arc and the rest are
 * stacked at the sides. _Process advances a per-slot wiggle wave started by mouse-wheel input,
 * chooses the layout, and eases the animation root toward a rest position captured in _Ready. Both
 * layouts swap a dragged card with a neighbour it has passed in the _cards list, then reorder the
 * Container's children so draw order follows the layout, with any hovered or dragged card moved
 * last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;

[Tool]
public partial class Hand : CardPile
{
	public enum EViewMode
	{
		NormalFan,
		Deck
	}

	/// <summary>
	/// When false, _Input drops every event except Escape, and IsCardBeingDraggedOrHovered reports
	/// no card, so nothing gets the hover lift.
	/// </summary>
	public bool EnabledInput { get; set; } = true;

	private bool _initialized;

	private bool _allowCardInput = true;

	/// <summary>
	/// Number of cards in the deck view's middle arc; the remaining cards are stacked at the sides.
	/// </summary>
	[Export] private int _deckViewMinCards = 6;

	/// <summary>
	/// With more cards than this, _Process switches to the deck view. The larger of this and
	/// _deckViewMinCards sizes the wiggle arrays.
	/// </summary>
	[Export] private int _normalViewMaxCards = 6;

	[Export] private float _normalViewCardSpacing = -200;

	[Export] private float _normalViewArcAngle = 15;

	[Export] private float _normalViewMaxWidth = 1500;

	[Export] private float _normalViewHeightMultiplier = 0.455f;

	[Export] private float _deckViewArcAngleSides = 30f;

	[Export] private float _deckViewSidesWidthPerCard = 20;

	[Export] private float _deckViewStepY = 5f;

	[Export] private float _deckViewSidesOffsetY = 20f;

	[Export] private float _deckViewCardSpacingMiddle = -200f;

	[Export] private float _deckViewArcAngleMiddle = 40f;
	
	[Export] private float _deckViewHoverMakeWayWidth = 100f;
	
	[Export] private ScrollBar _deckViewScrollBar;
	
	[Export] private float _deckViewHeightMultiplier = 0.455f;
	
	[Export] private float _deckViewOffsetY = 20f;

	/// <summary>
	/// Rate for frame-rate independent easing: each frame covers 1 - e^(-_lerp*delta) of the
	/// remaining distance. With 5 and delta 0.016 that is about 7.7%.
	/// </summary>
	[Export] private float _lerp = 5f;
	
	[Export] private Vector2 _hoverScale = Vector2.One * 1.3f;

	[Export] private Vector2 _hoverOffset = new Vector2(-100, -200);

	[Export] private Vector2 _normalViewHoverOffset = new Vector2(0f, -100);

	[Export] public Control Container;

	[Export] public EViewMode ViewMode;

	public Vector2 HoverOffset { get { return _hoverOffset; }  set { _hoverOffset  = value; } }

	public Vector2 NormalViewHoverOffset { get { return _normalViewHoverOffset;  } set { _normalViewHoverOffset = value; } }

	public float DeckViewOffsetY
	{
		get
		{
			return _deckViewOffsetY;
		}
	}

	/// <summary>
	/// Rest position of the animation root, captured in _Ready. The deck view offsets the target
	/// from it by _deckViewOffsetY.
	/// </summary>
	private Vector2 _thisStartPos;

	private Vector2 _thisTargetPos;

	/// <summary>
	/// Set true by events that reach the end of _Input and false by wheel events. Hover effects
	/// need it true, so the lift on a hovered card stops while the wheel is scrolling.
	/// </summary>
	private bool _hasInput;

	/// <summary>
	/// Per-slot wiggle offsets. Each slot is set to plus or minus _wiggleStrength when the wave
	/// reaches it, then decays toward zero. Slots are fan positions or positions within the middle
	/// arc.
	/// </summary>
	private float[] _wiggleStrengths;

	/// <summary>
	/// False means the slot is still waiting for the current wave to set it. A new wave clears
	/// every entry.
	/// </summary>
	private bool[] _wiggleStrengthsSet;

	[Export] private float _wiggleDelayBetweenCard;

	/// <summary>
	/// Seconds since the current wave started. It starts high, so no wave runs at first and the
	/// first wheel event passes the delay check.
	/// </summary>
	private float _sinceWiggleStart = 100;

	[Export] private float _wiggleStrength = 100;

	[Export] private float _wiggleLerp = 20;

	private bool _wiggleDirectionIsLeft;

	/// <summary>
	/// When false, IsCardBeingDraggedOrHovered returns false even for a dragged card, so no card is
	/// lifted, scaled or makes way.
	/// </summary>
	private bool _allowCardHoverEffects = true;

	private Control _animationRoot;

	[Export] private float _deckViewMiddleStepY;

	/// <summary>
	/// When false, _Process leaves the animation root's position alone.
	/// </summary>
	public bool HasControlOverOwnPosition { get; set; } = true;

	/// <summary>
	/// List index of the first card in the deck view's middle arc; always 0 in the fan view.
	/// </summary>
	public int FirstCardInViewIndex { get; private set; } = 0;

	protected override Control GetContainer()
	{
		return Container;
	}

	public void SetAllowCardHoverEffects(bool enabled)
	{
		_allowCardHoverEffects = enabled;
	}

	/// <summary>
	/// Defaults the animation root to the first child, then records its position as both rest and
	/// target.
	/// </summary>
	public override void _Ready()
	{
		if (_animationRoot == null)
		{
			_animationRoot = GetChild<Control>(0);
		}
		_thisTargetPos = _thisStartPos = _animationRoot.Position;
	}

	public override void _ExitTree()
	{
		SetHoversOff();
	}

    public override void _Notification(int what)
    {
        if (what == NotificationVisibilityChanged && !Visible)
        {
			SetHoversOff();
        }
    }

	/// <summary>
	/// Walks from the last card and calls OnMouseExited on each hovered card, so no card stays
	/// raised after hiding, leaving the tree or pressing Escape.
	/// </summary>
	private void SetHoversOff()
	{
		for (int i = _cards.Count - 1; i >= 0; i--)
		{
			Card card = _cards[i];
			if (card.IsHovered)
			{
				card.OnMouseExited();
			}
		}
	}

    /// <summary>
    /// Escape is handled before the visibility, pause and EnabledInput checks, so it clears hovers
    /// in every state.
    /// </summary>
    public override void _Input(InputEvent @event)
    {
        if (@event is InputEventKey keyEvent && keyEvent.Pressed && keyEvent.Keycode == Key.Escape)
        {
			SetHoversOff();
			return;
        }

		if (!IsVisibleInTree() || PauseMenu.IsPauseMenuOpen)
		{
			return;
		}

		if (!EnabledInput)
		{
			return;
		}

		if (!Sticker.AStickerIsBeingDragged && _wiggleStrengths != null && @event is InputEventMouseButton event0 && event0.ButtonIndex is MouseButton.WheelUp or MouseButton.WheelDown)
		{
			if (@event.IsPressed())
			{
				bool left = ((InputEventMouseButton)@event).ButtonIndex == MouseButton.WheelUp;
				// A new wave starts only when the previous one has had time to reach every slot,
				// or when the direction reverses. With a delay of 0.05 and six slots, that takes
				// 0.3 seconds.
				if (_sinceWiggleStart > _wiggleDelayBetweenCard * Mathf.Max(_deckViewMinCards, _normalViewMaxCards) || left != _wiggleDirectionIsLeft)
				{
					MusicManager.PlaySound("Card_Browse");
					_wiggleDirectionIsLeft = left;
					_sinceWiggleStart = 0;
					for (int i = 0; i < _wiggleStrengths.Length; i++)
					{
						_wiggleStrengthsSet[i] = false;
					}
				}
			}
			// Press and release of the wheel both land here, so neither counts as hover input.
			_hasInput = false;
			return;
		}

		_hasInput = true;
    }

	/// <summary>
	/// Stores the flag because the layouts reapply it every frame to middle and fan cards.
	/// Deck-view side cards are disabled regardless, unless dragged.
	/// </summary>
	public void SetCardsInput(bool enabled)
	{
		_allowCardInput = enabled;
		foreach (Card card in _cards)
		{
			card.SetInputEnabled(enabled);
		}
	}

	/// <summary>
	/// Subscribes the handlers only on the first call, so repeated calls do not stack
	/// subscriptions. The pile is then cleared and refilled.
	/// </summary>
	public void Initialize(IEnumerable<Card> cards)
	{
		if (!_initialized)
		{
			CardAdded += OnCardAdded;
			_deckViewScrollBar.ScrolledRecentlyValueChanged += OnScrolledRecentlyValueChanged;
		}
		_initialized = true;
		Clear();
		foreach (Card card in cards)
		{
			AddCard(card);
		}
	}

	/// <summary>
	/// Once the scroll bar stops counting as recently scrolled, recomputes hover from the mouse
	/// position, unless a card is being dragged. A hidden hand only clears its hovers.
	/// </summary>
	private void OnScrolledRecentlyValueChanged(bool scrolledRecently)
	{
		bool foundHovered;
		if (!IsVisibleInTree())
		{
			for (int i = _cards.Count - 1; i >= 0; i--)
			{
				Card card = _cards[i];
				if (card.IsHovered)
				{
					card.OnMouseExited();
				}
			}
			return;
		}
		if (scrolledRecently)
		{
			return;
		}
		foreach (Card card in _cards)
		{
			if (card.IsBeingDragged)
			{
				return;
			}
		}
		
		foundHovered = false;
		// Walks from the last card, so when several overlap the mouse, the one later in the list
		// is entered and every other input-enabled card is exited.
		for (int i = _cards.Count - 1; i >= 0; i--)
		{
			Card card = _cards[i];
			if (!card.IsInputEnabled)
			{
				continue;
			}
			if (card.IsMouseOver() && !foundHovered)
			{
				foundHovered = true;
				card.OnMouseEntered();
			}
			else
			{
				card.OnMouseExited();
			}
		}
	}

	private void OnCardAdded(Card card)
	{
		// The class runs in the editor too, so the default animation plays only in the running
		// game.
		if (!Engine.IsEditorHint())
		{
			card.Play_Default_Animation();
		}
	}

	public override void _Process(double delta)
	{
		// Arrays are created lazily, with every slot marked as set, so no wiggle fires until a
		// wheel event clears the flags.
		if (_wiggleStrengthsSet == null || _wiggleStrengths == null)
		{
			int count = Mathf.Max(_deckViewMinCards, _normalViewMaxCards);
			_wiggleStrengths = new float[count];
			_wiggleStrengthsSet = new bool[count];
			for (int i = 0; i < _wiggleStrengthsSet.Length; i++)
			{
				_wiggleStrengthsSet[i] = true;
			}
		}

		_sinceWiggleStart += (float)delta;
		// Wheel up sends the wave from slot 0 upward with positive strength, slot i firing at i
		// times the delay. Otherwise it runs from the last used slot down with negative strength:
		// with 4 cards and delay 0.05, slot 3 fires at 0 s and slot 0 at 0.15 s.
		if (_wiggleDirectionIsLeft)
		{
			int lengthToUse = Mathf.Min(_wiggleStrengths.Length, _cards.Count);
			for (int i = 0; i < lengthToUse; i++)
			{
				if (_sinceWiggleStart - Single.Epsilon >= i * _wiggleDelayBetweenCard)
				{
					if (!_wiggleStrengthsSet[i])
					{
						_wiggleStrengthsSet[i] = true;
						_wiggleStrengths[i] = _wiggleStrength;
					}
					else
					{
						// Exponential decay toward zero, independent of frame rate.
						_wiggleStrengths[i] = Mathf.Lerp(_wiggleStrengths[i], 0f, 1 - Mathf.Exp(-_wiggleLerp * (float)delta));
					}
				}
				else if (Mathf.Abs(_wiggleStrengths[i]) > 0f)
				{
					_wiggleStrengths[i] = Mathf.Lerp(_wiggleStrengths[i], 0f, 1 - Mathf.Exp(-_wiggleLerp * (float)delta));
				}
			}
		}
		else
		{
			int lengthToUse = Mathf.Min(_wiggleStrengths.Length, _cards.Count);
			for (int i = lengthToUse - 1; i >= 0; i--)
			{
				if (_sinceWiggleStart - Single.Epsilon >= (lengthToUse - 1 - i) * _wiggleDelayBetweenCard)
				{
					if (!_wiggleStrengthsSet[i])
					{
						_wiggleStrengthsSet[i] = true;
						_wiggleStrengths[i] = -_wiggleStrength;
					}
					else
					{
						_wiggleStrengths[i] = Mathf.Lerp(_wiggleStrengths[i], 0f, 1 - Mathf.Exp(-_wiggleLerp * (float)delta));
					}
				}
				else if (Mathf.Abs(_wiggleStrengths[i]) > 0f)
				{
					_wiggleStrengths[i] = Mathf.Lerp(_wiggleStrengths[i], 0f, 1 - Mathf.Exp(-_wiggleLerp * (float)delta));
				}
			}
		}

		// The wiggle state is advanced before this return, so it keeps decaying in an empty hand.
		if (!Cards.Any())
		{
			return;
		}

		if (_cards.Count > _normalViewMaxCards)
		{
			DeckView((float)delta);
			_thisTargetPos = _thisStartPos + new Vector2(0, _deckViewOffsetY);
		}
		else
		{
			_thisTargetPos = _thisStartPos;
			NormalFanView((float)delta);
		}

		if (!Engine.IsEditorHint() && HasControlOverOwnPosition)
		{
			// The root eases at a fixed rate of 10, not at _lerp.
			_animationRoot.Position = _animationRoot.Position.Lerp(_thisTargetPos, 1 - Mathf.Exp(-10 * (float)delta));
		}
	}
	public void ScrollStepLeft()
	{
		_deckViewScrollBar.StepLeft();
	}

	private void DeckView(float delta)
	{
		// Sometimes the max value or something changes so this shouldnt be at initialize
		_deckViewScrollBar.MinValue = 0.1f;
		// The bar spans 0.1 to 1.1, and the value below is shifted back so the view fraction runs
		// from 0 to 1.
		_deckViewScrollBar.MaxValue = 1 + 0.1f;
		
		// The value of the scrollbar
		double viewValue = Mathf.Clamp(_deckViewScrollBar.Value, 0.1f, 1 + 0.1f) - 0.1f;
		// Example with 10 cards and 6 middle slots at fraction 0.6: first index is round(5.4) = 5,
		// which is not below 3, so left count is floor(4 * 0.6) = 2 and right count is 10 - 8 = 2.
		// At fraction 0.2, round(1.8) = 2 is below 3, so left count is 0 and right count is 4.
		int shownFirstCardIndex = Mathf.RoundToInt((_cards.Count - 1) * viewValue);
		int stepCount = _cards.Count - _deckViewMinCards;

		// See how much card we have to show at the left side
		int leftSideCardCount = shownFirstCardIndex < Mathf.FloorToInt(_deckViewMinCards / 2f) ? 0 : Mathf.FloorToInt(stepCount * viewValue);
		// Add the remaining card amount to the right side so that we always show as many cards as there is in _deckViewMinCards amount
		int rightSideCardCount = Mathf.Max(0, _cards.Count - (leftSideCardCount + _deckViewMinCards));

		// In the example above, the step is 1/4 of the range, so each step shifts the view by one
		// card.
		_deckViewScrollBar.Step = 1f / (leftSideCardCount + rightSideCardCount); // this will allow us to scroll by card
		
		int visibleCardsAmount = Mathf.Min(_cards.Count, _cards.Count - leftSideCardCount - rightSideCardCount);
		// Per-card advance is the first card's unscaled width plus half the middle spacing times
		// the hand's scale. The total covers only the visible middle cards and is centred on x =
		// 0.
		float totalWidth = (Cards.First().GetRect().Size.X / Cards.First().Scale.X + _deckViewCardSpacingMiddle / 2f * GetTransform().Scale.X) * visibleCardsAmount;
		float cardSpacingWidth = totalWidth / visibleCardsAmount;
		Vector2 nextCardPos = Vector2.Zero;
		nextCardPos.X -= totalWidth / 2f;

		float angleMiddle = -_deckViewArcAngleMiddle / 2f;
		// Angles spread from minus half to plus half of _deckViewArcAngleMiddle across the visible
		// cards.
		float angleIncrease = _deckViewArcAngleMiddle / Mathf.Min(_cards.Count - 1, visibleCardsAmount - 1);
		
		float heightMultiplierMiddle = (_deckViewArcAngleMiddle * _deckViewHeightMultiplier);
		
		float middle = Mathf.Min(_cards.Count - 1, _deckViewMinCards) / 2f;
		
		// We show the cards on the left side of things, that are not in view and have arc motion
		float sidesWidthPerCard = _deckViewSidesWidthPerCard;
		// Left-side cards overlap by _deckViewSidesWidthPerCard. The one furthest out sits lowest
		// by _deckViewStepY per step and is tilted by the side angle. With width 20 and two cards,
		// they sit at -20 and 0 from the arc start. Clicking one steps the scroll left.
		for (int i = 0; i < leftSideCardCount; i++)
		{
			Card card = _cards[i];
			card.SetInputAreaMode(Card.InputAreaMode.WholeCard);
			if (card.PressedThisFrame)
			{
				_deckViewScrollBar.StepLeft();
			}
			if (!card.IsBeingDragged)
			{
				card.SetInputEnabled(false);
			}
			int sideAmount = leftSideCardCount - i;
			float posX = nextCardPos.X + sidesWidthPerCard - sidesWidthPerCard * sideAmount;
			
			float angle = -_deckViewArcAngleSides;
			if (card.IsBeingDragged)
			{
				angle = 0.0f;
			}
			else if (card.IsHovered)
			{
				angle *= 1.08f;
			}
			if (!card.IsBeingDragged)
			{
				card.Position = card.Position.Lerp(new (posX, nextCardPos.Y + _deckViewStepY * sideAmount), 1 - Mathf.Exp(-_lerp * (float)delta));
				card.Scale = card.Scale.Lerp(Vector2.One, 1 - Mathf.Exp(-_lerp * 2f * (float)delta));
			}
			card.Rotation = Mathf.LerpAngle(card.Rotation, Mathf.DegToRad(angle), 1 - Mathf.Exp(-_lerp * (float)delta));
		}
		FirstCardInViewIndex = leftSideCardCount;
		
		// Middle-arc cards keep input, follow the arc angle and rise by an eased curve. eval is 1
		// at the arc centre and falls with distance from it. In Godot y grows downward, so a
		// negative height value lifts the card.
		int index = 0;
		for (int i = leftSideCardCount; i < leftSideCardCount + _deckViewMinCards && i < _cards.Count; i++)
		{
			Card card = _cards[i];
			card.SetInputAreaMode(Card.InputAreaMode.ExceptBorder);
			card.SetInputEnabled(_allowCardInput);
			float currentCardPosY = nextCardPos.Y; // Reset the offset
			float newPosX = nextCardPos.X + cardSpacingWidth;
			Vector2 newScale = Vector2.One;
			float angle = angleMiddle + index * angleIncrease;
			
			if (i == leftSideCardCount)
			{
				// Because these cards are rotated its easier to make the middle be slightly at left instead of at right
				newPosX = nextCardPos.X;
			}
			
			float middleCardCenterPos = leftSideCardCount + (visibleCardsAmount - 1) / 2f;
			float middleDifference = Mathf.Abs(i - middleCardCenterPos);
			float eval = 1f - middleDifference / Mathf.Max(1, middle);
			
			// Make the cards that are in the middle higher
			float heightMultiplier = EaseOutQuad.Eval(eval) * (-heightMultiplierMiddle * visibleCardsAmount + _deckViewMiddleStepY);
			currentCardPosY += heightMultiplier;
			
			nextCardPos.X = newPosX;
			// Cards after the hovered or dragged one move right by at least 40% of
			// _deckViewHoverMakeWayWidth. With left count 2, hovered slot 4 and card 6, total is
			// 3, distance 2, t0 is 1/3, so the shift is 0.4 * 100 = 40. Only shifts above 10 are
			// added.
			if (_allowCardHoverEffects && IsCardBeingDraggedOrHovered(0, _cards.Count, out int hoveredCardIndex))
			{
				// Make way
				if (i != hoveredCardIndex && i > leftSideCardCount - 1 && i < leftSideCardCount + _deckViewMinCards)
				{
					int total;
					if (i < hoveredCardIndex)
					{
						total = Mathf.Abs(hoveredCardIndex - leftSideCardCount);
					}
					else
					{
						total = Mathf.Abs(hoveredCardIndex - (leftSideCardCount + _deckViewMinCards - 1));
					}
					total = Mathf.Min(visibleCardsAmount, total);
					
					
					int distance = Mathf.Min(visibleCardsAmount, Mathf.Abs(i - hoveredCardIndex));
					float t0 = 1f - (((float)distance) / Mathf.Max(1, total));
					float makeWayWidth = i < hoveredCardIndex ? (t0 * -_deckViewHoverMakeWayWidth / 2f) : Mathf.Max(0.4f, t0) * _deckViewHoverMakeWayWidth;
					if (makeWayWidth > 10)
					{
						newPosX += makeWayWidth;
					}
				}
				// Subtracting heightMultiplier makes the lifted height the same whichever slot the
				// hovered card is in.
				if (i == hoveredCardIndex)
				{
					newScale = _hoverScale;
					currentCardPosY += _hoverOffset.Y - heightMultiplier;
					newPosX += _hoverOffset.X;
					if (card.IsBeingDragged)
					{
						angle = 0.0f;
					}
					else if (card.IsHovered)
					{
						angle *= 0.75f;
					}
				}
			}
			
			// So that the angle can match the amount of the cards
			if (_deckViewScrollBar.IsNearEdge)
			{
				newPosX += eval * _wiggleStrengths[index] * visibleCardsAmount * 2;
				angle += Mathf.DegToRad(_wiggleStrengths[index] * 60f);
			}

			// A dragged card's position is left to the drag; only its scale eases back to one.
			if (!card.IsBeingDragged)
			{
				card.Position = card.Position.Lerp(new (newPosX, currentCardPosY), 1 - Mathf.Exp(-_lerp * delta));
				card.Scale = card.Scale.Lerp(newScale, 1 - Mathf.Exp(-_lerp * delta));
			}
			else
			{
				card.Scale = card.Scale.Lerp(Vector2.One, 1 - Mathf.Exp(-_lerp * delta));
			}
			card.Rotation = Mathf.LerpAngle(card.Rotation, Mathf.DegToRad(angle), 1 - Mathf.Exp(-_lerp * (float)delta));
			index++;
		}
		
		// Show the ones that are seen normally towards the right
		float sidesOffset = nextCardPos.Y;
		index = 0;
		
		// Right-side cards step outward by _deckViewSidesWidthPerCard from the last middle card,
		// each lower by _deckViewStepY. Clicking one steps the scroll right.
		for (int i = (leftSideCardCount + _deckViewMinCards); i < _cards.Count; i++)
		{
			Card card = _cards[i];
			card.SetInputAreaMode(Card.InputAreaMode.WholeCard);
			if (card.PressedThisFrame)
			{
				_deckViewScrollBar.StepRight();
			}
			if (!card.IsBeingDragged)
			{
				card.SetInputEnabled(false);
			}
			nextCardPos.X += sidesWidthPerCard;
			float angle = _deckViewArcAngleSides;
			if (card.IsBeingDragged)
			{
				angle = 0.0f;
			}
			else if (card.IsHovered)
			{
				angle *= 1.08f;
			}
			if (!card.IsBeingDragged)
			{
				card.Position = card.Position.Lerp(new (nextCardPos.X, nextCardPos.Y + sidesOffset + _deckViewStepY * index), 1 - Mathf.Exp(-_lerp * (float)delta));
				card.Scale = card.Scale.Lerp(Vector2.One, 1 - Mathf.Exp(-_lerp * 2f * (float)delta));
			}
			card.Rotation = Mathf.LerpAngle(card.Rotation, Mathf.DegToRad(angle), 1 - Mathf.Exp(-_lerp * (float)delta));
			index++;
		}
		
		// Swap cards to match the wanted position
		for (int i = 0; i < _cards.Count; i++)
		{
			// A dragged card that has passed a neighbour swaps with it in the list. If that
			// neighbour is outside the middle arc, the view scrolls one step instead, and not
			// again while the bar counts as recently scrolled.
			Card card = _cards[i];
			if (card.IsBeingDragged)
			{
				float pos = card.Position.X;
				if (i < _cards.Count - 1)
				{
					// Make sure the card is in middle if it gets to an empty position
					Card cardNext = _cards[i + 1];
					if (cardNext.Position.X < pos)
					{
						if (i + 1 > leftSideCardCount + visibleCardsAmount - 1)
						{
							if (_deckViewScrollBar.IsScrolledRecently)
							{
								continue;
							}
							_deckViewScrollBar.StepRight();
							continue;
						}
						_cards[i] = cardNext;
						_cards[i + 1] = card;
						continue;
					}
				}
				if (i > 0)
				{
					Card cardPrev = _cards[i - 1];
					if (cardPrev.Position.X > pos)
					{
						if (i - 1 < leftSideCardCount)
						{
							if (!_deckViewScrollBar.IsScrolledRecently)
							{
								_deckViewScrollBar.StepLeft();
							}
							continue;
						}
						_cards[i] = cardPrev;
						_cards[i - 1] = card;
					}
				}
			}
		}

		// Move the cards in the Godot node tree to match the wanted order
		index = 0;
		// Children are ordered left cards, then right cards in reverse so inner ones draw above
		// outer ones, then the middle arc last so it draws on top.
		for (int i = 0; i < leftSideCardCount; i++)
		{
			Container.MoveChild(_cards[i], index);
			index++;
		}
		for (int i = _cards.Count - 1; i >= (leftSideCardCount + _deckViewMinCards); i--)
		{
			Container.MoveChild(_cards[i], index);
			index++;
		}
		for (int i = leftSideCardCount; i < (leftSideCardCount + _deckViewMinCards); i++)
		{
			Container.MoveChild(_cards[i], index);
			index++;
		}
		// Move the cards in the Godot node tree to match the wanted order, check if there is one with hover or input
		if (IsCardBeingDraggedOrHovered(leftSideCardCount, leftSideCardCount + _deckViewMinCards, out int hoveredCard))
		{
			// The hovered or dragged middle card moves to the last child index so it draws above
			// its neighbours.
			Container.MoveChild(_cards[hoveredCard], _cards.Count - 1);
		}
	}
	
	/// <summary>
	/// A dragged card in [start, end) wins first, even while scrolling or without input. Otherwise
	/// the first input-enabled hovered card wins, but only when the bar was not scrolled recently
	/// and _hasInput is set. On false, index is 0.
	/// </summary>
	private bool IsCardBeingDraggedOrHovered(int start, int end, out int index)
	{
		if (!EnabledInput || !_allowCardHoverEffects)
		{
			index = 0;
			return false;
		}

		for (int i = start; i < end && i < _cards.Count; i++)
		{
			if (_cards[i].IsBeingDragged)
			{
				index = i;
				return true;
			}
		}

		if (_deckViewScrollBar.IsScrolledRecently)
		{
			index = 0;
			return false;
		}

		if (!_hasInput)
		{
			index = 0;
			return false;
		}
		
		for (int i = start; i < end && i < _cards.Count; i++)
		{
			Card card = _cards[i];
			if (card.IsInputEnabled && card.IsHovered) {
				index = i;
				return true;
			}
		}
		index = 0;
		return false;
    }

	/// <summary>
	/// Spreads all cards over at most _normalViewMaxWidth, with angles from minus half to plus half
	/// of _normalViewArcAngle. eval is 0 at the centre card and reaches 0.5 at the ends. For 5
	/// cards: middle is 4, card 0 has difference 2, so eval is 0.5.
	/// </summary>
	private void NormalFanView(float delta)
	{
		FirstCardInViewIndex = 0;
		float totalWidth = Mathf.Min(_normalViewMaxWidth, GetTotalWidth());
		Vector2 nextCardPos = Vector2.Zero;
		nextCardPos.X -= totalWidth / 2f;
		float cardSpacingWidth = totalWidth / _cards.Count;
		float angleMiddle = _cards.Count > 1 ? -_normalViewArcAngle / 2f : 0f;
		float angleIncrease = _normalViewArcAngle / Mathf.Max(1, _cards.Count - 1);
		float heightMultiplierMiddle = (_normalViewArcAngle * _normalViewHeightMultiplier);
		
		// Equals _cards.Count - 1.
		int middle = Mathf.Abs(0 - (_cards.Count - 1));
		int hoveredCardIndex = 0;
		bool foundHoveredCard = _allowCardHoverEffects && IsCardBeingDraggedOrHovered(0, _cards.Count, out hoveredCardIndex);
		
		
		for (int i = 0; i < _cards.Count; i++)
		{
			Card card = _cards[i];
			card.SetInputAreaMode(Card.InputAreaMode.ExceptBorder);
			card.SetInputEnabled(_allowCardInput);
			float currentCardPosY = nextCardPos.Y; // Reset the offset
			float newPosX = nextCardPos.X + cardSpacingWidth;
			if (i == 0)
			{
				// Because these cards are rotated its easier to make the middle be slightly at left instead of at right
				newPosX = nextCardPos.X;
			}
			
			float middleCardCenterPos = (_cards.Count - 1) / 2f;
			float middleDifference = Mathf.Abs(i - middleCardCenterPos);
			float eval = middleDifference / Mathf.Max(1, middle);
			float heightMultiplier = EaseInQuad.Eval(eval) * (heightMultiplierMiddle * _cards.Count);
			currentCardPosY += heightMultiplier;
			
			nextCardPos.X = newPosX;
			// i stays below the array length, because this view only runs with at most
			// _normalViewMaxCards cards and the array has at least that many slots.
			newPosX += _wiggleStrengths[i] * _cards.Count; // So that the angle can match the amount of the cards
			
			// The mouse input area shrinks toward the ends: scale 1 at the centre, 0.5 at the
			// outer cards.
			card.SetMouseInputAreaScale(1f - eval);

			float angle = angleMiddle + i * angleIncrease;
			Vector2 newScale = Vector2.One;
			if (foundHoveredCard && i == hoveredCardIndex)
			{
				if (card.IsBeingDragged)
				{
					angle = 0.0f;
				}
				else if (card.IsHovered)
				{
					angle *= 0.75f;
				}
				newScale = _hoverScale;
				currentCardPosY += _normalViewHoverOffset.Y - heightMultiplier;
				newPosX += _normalViewHoverOffset.X;
			}
			
			if (!card.IsBeingDragged)
			{
				card.Position = card.Position.Lerp(new (newPosX, currentCardPosY), 1 - Mathf.Exp(-_lerp * (float)delta));
				card.Scale = card.Scale.Lerp(newScale, 1 - Mathf.Exp(-_lerp * (float)delta));
			}
			else
			{
				card.Scale = card.Scale.Lerp(Vector2.One, 1 - Mathf.Exp(-_lerp * 2f * (float)delta));
			}

			angle += (Mathf.DegToRad(_wiggleStrengths[i] * 60f));
			card.Rotation = Mathf.LerpAngle(card.Rotation, Mathf.DegToRad(angle), 1 - Mathf.Exp(-_lerp * (float)delta));

			// In the fan every card is visible, so a dragged card always swaps with a passed
			// neighbour; there is no scrolling here.
			if (card.IsBeingDragged)
			{
				float pos = card.Position.X;
				if (i < _cards.Count - 1)
				{
					// Make sure the card is in middle if it gets to an empty position
					Card cardNext = _cards[i + 1];
					if (cardNext.Position.X < pos)
					{
						// Swap
						_cards[i] = cardNext;
						_cards[i + 1] = card;
						continue;
					}
				}

				if (i > 0)
				{
					Card cardPrev = _cards[i - 1];
					if (cardPrev.Position.X > pos)
					{
						// Swap
						_cards[i] = cardPrev;
						_cards[i - 1] = card;
					}
				}
			}
		}
		// Move the cards in the Godot node tree to match the wanted order
		for (int i = 0; i < _cards.Count; i++)
		{
			// Child order follows list order, so later cards draw over earlier ones.
			Container.MoveChild(_cards[i], i);
		}
		if (foundHoveredCard)
		{
			// Move the cards in the Godot node tree to match the wanted order, check if there is one with hover or input
			Container.MoveChild(_cards[hoveredCardIndex], _cards.Count - 1);
		}
	}

	public void SetCardsSelectable(bool selectable)
	{
		foreach (Card card in _cards)
		{
			card.SetSelectable(selectable);
		}
	}

	/// <summary>
	/// Selected cards stay selectable so they can be deselected; unselected ones cannot be picked.
	/// </summary>
	public void AllowOnlyDeselectingCards()
	{
		foreach (Card card in _cards)
		{
			card.SetSelectable(card.IsSelected);
		}
	}

	public float GetTotalWidth()
	{
		// Each card adds its unscaled width plus half of _normalViewCardSpacing, and the sum is
		// scaled by the hand's scale. Four 300-wide cards with spacing -200 at scale 1 give 4 *
		// 200 = 800.
		return Cards.Sum(c => c.GetRect().Size.X / c.Scale.X + _normalViewCardSpacing / 2f) * GetTransform().Scale.X;
	}
}
