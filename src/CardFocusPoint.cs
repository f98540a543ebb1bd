/*
 * Gathers cards into an animated stack. AddCard reparents a card, turns off its input and
 * selection, and records a TrackedInstance keyed by that card. Each _Process frame then eases
 * every tracked card from the position, rotation and scale it had when added toward its stack
 * offset, zero rotation and unit scale. Queued cards sit behind the stack at negative offsets.
 * When a card is about to leave the tree, the child_exiting_tree handler drops its entry and turns
 * its input back on.
 */
using Godot;
using System.Collections.Generic;
using System.Linq;

public partial class CardFocusPoint : Control
{
	public int StackSize => _instances.Count;
	public int NonQueueStackSize => _instances.Count(i => !i.Value.InQueue);

	/// <summary>
	/// Holds one card's starting transform and the deltas to its target, so every frame is computed
	/// from these fixed start values rather than from the card's current transform.
	/// </summary>
	private class TrackedInstance
	{
		public Card Card { get; private set; }
		public bool InQueue { get; set; }
		private float _secondsPassed;
		private readonly float _rotationTranslation;
		
		// Store start and end positions, rotation and scale for easing
		private readonly Vector2 _startPosition;
		private readonly float _startRotation;
		private readonly Vector2 _startScale;
		private readonly Vector2 _scaleTranslation;
		private readonly float _transitionSeconds;
		private readonly Vector2 _endPosition;
		private readonly Vector2 _translation;
		
		public TrackedInstance(Card card, float transitionSeconds, Vector2 offset, bool inQueue)
		{
			Card = card;
			InQueue = inQueue;
			_transitionSeconds = transitionSeconds;
			card.SetInputEnabled(false);
			card.SetSelectable(false);
			card.SetSelected(false);
			
			// Store start values
			_startPosition = card.Position;
			_endPosition = Vector2.Zero + offset;
			_translation = _endPosition - _startPosition;
			
			_startScale = card.Scale;
			_scaleTranslation = Vector2.One - _startScale;

			_startRotation = card.Rotation;
			// AngleDifference gives the shortest signed turn to zero, so a card at 350 degrees
			// turns +10 degrees rather than -350.
			_rotationTranslation = Mathf.AngleDifference(_startRotation, 0);
			
			card.Visible = true;
			_secondsPassed = 0f;
		}

		public void OnCardExited(Card c)
		{
			if (c != Card)
				return;

			c.SetInputEnabled(true);
			c.SetSelectable(false);
			c.SetSelected(false);
		}

		public void Process(float delta)
		{
			// Elapsed time keeps growing past the transition length. The ratio below is clamped to
			// 1 so the card settles exactly on its target, while IsCardInFocus compares against
			// this raw total.
			_secondsPassed += delta;
			if (Card is null)
				return;

			// Calculate the easing progress (0 to 1)
			var f = Mathf.Min(1.0f, _secondsPassed / _transitionSeconds);
			
			// Apply easing to position, rotation, and scale
			Card.Position = _startPosition + EaseInCubic.Eval(f) * _translation;
			Card.Rotation = _startRotation + EaseInCubic.Eval(f) * _rotationTranslation;
			
			var scale = _startScale + EaseInCubic.Eval(f) * _scaleTranslation;
			Card.Scale = scale;
		}

		public bool IsCardInFocus()
		{
			if (Card == null)
				return false;
			// The comparison is strict, so with 0.2 seconds the card counts as in focus only on
			// the first frame after elapsed time passes 0.2.
			return _secondsPassed > _transitionSeconds;
		}
	}

	public bool UpdateProcess = true;

	[Export]
	private float _transitionSeconds = 0.2f;
	[Export]
	private Vector2 _offsetEachCardInStack = new(20, 20);

	private readonly Dictionary<Card, TrackedInstance> _instances = [];
	
	public Card GetTopCard()
	{
		// Scans from the last child because later children draw above earlier ones. Non-card
		// children are skipped, and null is returned after logging if no child is a card.
		for (int childIdx = GetChildCount() - 1; childIdx >= 0; childIdx--)
		{
			if (GetChild(childIdx) is not Card card)
				continue;

			return card;
		}

		GD.PrintErr("NO CARDS FOUND");
		
		return null;
	}

	public Card GetBottomCard()
	{
		return GetChild<Card>(0);
	}
	
	public IEnumerable<Card> AllCards()
	{
		return _instances.Keys;
	}

	public override void _Ready()
	{
		if (Engine.IsEditorHint())
			return;
		Connect("child_exiting_tree", new Callable(this, nameof(OnChildExited)));
	}

	private void OnChildExited(Node child)
	{
		if (child is Card card && _instances.Remove(card, out var instance))
			instance.OnCardExited(card);
	}

	public IEnumerable<Card> GetQueuedCards()
	{
		return _instances.Values.Where(i => i.InQueue).Select(i => i.Card);
	}

	public void AddCard(Card card, bool toQueue = false)
	{
		// A card that is already tracked is ignored, so adding it again does not restart its
		// animation or move it to a new slot.
		if (_instances.ContainsKey(card))
			return;
		
		// Reparent keeps the global transform by default, so the Position captured in
		// TrackedInstance is the card's on-screen spot relative to this node.
		if (card.GetParent() is not null)
			card.Reparent(this);
		else
			AddChild(card);

		if (toQueue)
		{
			// Index 0 draws beneath the stack. Offsets grow away from it: with (20,20), the first
			// queued card targets (-20,-20) and the second (-40,-40).
			MoveChild(card, 0);
			_instances.Add(card, new TrackedInstance(card, _transitionSeconds, -_offsetEachCardInStack * (1 + _instances.Count(i => i.Value.InQueue)), true));
		}
		else
		{
			// Stacked cards fan out by the number of non-queued cards already tracked: the first
			// goes to (0,0) and the third to (40,40) with the default offset.
			_instances.Add(card, new TrackedInstance(card, _transitionSeconds, _offsetEachCardInStack * _instances.Count(i => !i.Value.InQueue), false));
		}
	}
	
	public override void _Process(double delta)
	{
		// When this is false, tracked cards freeze mid-move and their elapsed time stops, which
		// also delays IsCardInFocus.
		if (!UpdateProcess)
			return;
		
		foreach (var i in _instances)
			i.Value.Process((float)delta);
	}
	
	public bool IsCardInFocus(Card c)
	{
		if (!_instances.TryGetValue(c, out var card))
			return false;

		return card.IsCardInFocus();
	}
}
