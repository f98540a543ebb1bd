/*
 * Raises the hand's animation root while the pointer is over the hand area, the sort container, or
 * a hovered or dragged hand card, and lowers it otherwise. _Input sets the hover flag and _Process
 * eases toward the target.
 */
using Godot;
using System.Linq;

public partial class HandHoverArea : Control
{
	[Export] float _hoverHeight = -200f;
	[Export] CardEditor _cardEditor;
	[Export] Control _handAnimationRoot;
	[Export] Hand _hand;
	[Export] Control _sortContainer;
	Node2D _cachedNode;
	bool _isMouseOver = false;

	public override void _Ready()
	{
		_cachedNode = new Node2D();
		_hand.HasControlOverOwnPosition = false;
	}

	public override void _Input(InputEvent @event)
	{
		if (@event is InputEventMouse mouseEvent)
		{
			bool overSortContainer = false;
			if (_sortContainer != null)
				overSortContainer = IsMouseOver(mouseEvent.GlobalPosition, _sortContainer);
			// While any craft-area card is being dragged, the hand stays lowered.
			_isMouseOver = !_cardEditor.AnyAreaCardIsBeingDragged() && (IsHoveringHandCard() || IsMouseOver(mouseEvent.GlobalPosition, this) || overSortContainer);
		}
	}
	
	bool IsHoveringHandCard()
	{
		foreach (var card in _hand.Cards)
		{
			if (card.IsHovered) return true;
			if (card.IsBeingDragged) return true;
		}
		return false;
	}

	public override void _Process(double delta)
	{
		Vector2 targetPosition = new Vector2(0, _isMouseOver ? _hoverHeight : 0f);
		targetPosition += new Vector2(0, _hand.DeckViewOffsetY);
		// With fewer than seven cards the offset nets to -0.5 × DeckViewOffsetY; an offset of 100
		// gives 100 - 150 = -50.
		if (_hand.Cards.Count() < 7) targetPosition += new Vector2(0, -_hand.DeckViewOffsetY * 1.5f);
		_handAnimationRoot.Position = _handAnimationRoot.Position.Lerp(targetPosition, 1f-Mathf.Exp(-20f * (float)delta));
	}

	bool IsMouseOver(Vector2 mousePosition, Control control)
	{
		// The reused Node2D is parented briefly so that ToLocal maps the global mouse point into
		// the control's local space, which is then tested against a rect from the origin to Size.
		control.AddChild(_cachedNode);
		var localMousePosition = _cachedNode.ToLocal(mousePosition);
		control.RemoveChild(_cachedNode);
		Rect2 localRect = new Rect2(Vector2.Zero, control.Size);
		return localRect.HasPoint(localMousePosition);
	}
}
