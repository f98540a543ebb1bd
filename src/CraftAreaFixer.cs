/*
 * Keeps craft-area cards inside this control's on-screen horizontal span. Child add and remove
 * events on _craftArea register or unregister each Card, along with its DragStopped handler. Each
 * frame, _Process eases every listed card that is not being dragged back between the left and
 * right edges.
 */
using Godot;
using System.Collections.Generic;
using System.Linq;

public partial class CraftAreaFixer : Control
{
	[Export] public Control _craftArea;
	List<Card> _updateCards = new();
	List<Card> _registeredCards = new();

	public override void _Ready()
	{
		_craftArea.ChildEnteredTree += AddCard;
		_craftArea.ChildExitingTree += RemoveCard;
	}

	void AddCard(Node node)
	{
		if (node is not Card card) return;
		// Skipping known cards avoids subscribing CardMoved twice if the same card enters again.
		if (_registeredCards.Contains(card)) return;
		card.DragStopped += CardMoved;
		_registeredCards.Add(card);
		_updateCards.Add(card);
	}

	void RemoveCard(Node node)
	{
		if (node is not Card card) return;
		if (!_registeredCards.Contains(card)) return;
		card.DragStopped -= CardMoved;
		_registeredCards.Remove(card);
		_updateCards.Remove(card);
	}
	
	public override void _ExitTree()
	{
		foreach (var card in _registeredCards) card.DragStopped -= CardMoved;
		_registeredCards.Clear();
		_updateCards.Clear();
	}

	void CardMoved(Card card)
	{
		// If a drag ends while processing is off, the card leaves the clamping list; otherwise it
		// rejoins.
		if (IsProcessing())
		{
			if (!_updateCards.Contains(card))
			{
				_updateCards.Add(card);
			}
		}
		else
		{
			if (_updateCards.Contains(card))
			{
				_updateCards.Remove(card);
			}
		}
	}

	public override void _Process(double delta)
	{
		float minX = GlobalPosition.X;
		foreach (var card in _updateCards)
		{
			if (!card.CancelButton.TextureButton.Visible)
			{
				card.CancelButton.TextureButton.Visible = true;
			}
			if (!card.IsBeingDragged)
			{
				var newCardPosition = card.GlobalPosition;
				var cardScreenSize = card.Size * Scale;
				// The right limit leaves room for the card's scaled width. With minX 100, Size.X
				// 500, Scale 1 and a 100-wide card, maxX is 500, so a card at 550 eases to 500.
				var maxX = minX + Size.X * Scale.X - cardScreenSize.X;
				var newX = newCardPosition.X;
				if (newX < minX) newX = minX;
				if (newX > maxX) newX = maxX;
				var newPosition = new Vector2(newX, newCardPosition.Y);
				var adjustVector = newPosition - newCardPosition;
				var finalPosition = card.Position + adjustVector;
				// This easing does not depend on frame rate: at 60 fps the card covers about 0.28
				// of the remaining gap each frame.
				card.Position = card.Position.Lerp(finalPosition, 1f-Mathf.Exp(-20f * (float)delta));
			}
		}
	}
}
