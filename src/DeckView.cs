using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class DeckView : Control
{
	/// <summary>
	/// Set only by the mouse enter/exit signals, so it stays false if the control never receives
	/// mouse events.
	/// </summary>
	public bool IsHovered
	{
		get;
		private set;
	}
	
	[Export] private Hand _hand;
	
	public event Action Pressed;
	
	public override void _Ready()
	{
		// Detect hovering on control:
		// https://docs.godotengine.org/en/stable/classes/class_control.html#class-control-signal-mouse-entered
		MouseEntered += OnMouseEntered;
		MouseExited += OnMouseExited;
	}
	
	private void OnMouseEntered()
	{
		IsHovered = true;
	}

	// Method to handle when the mouse cursor exits the node
	private void OnMouseExited()
	{
		IsHovered = false;
	}

	
	/// <summary>
	/// Cloning is lazy: CreateCopy runs only when the hand enumerates the sequence, and again on
	/// each re-enumeration.
	/// </summary>
	public void Initialize(IEnumerable<Card> cards)
	{
		// We must clone the card so we have a different reference. Otherwise the behaviour will be kinda weird 
		var clonedCards = cards.Select(c => CardFactory.CreateCopy(c, false));
		_hand.Initialize(clonedCards);
	}
	
	public override void _Input(InputEvent @event)
	{
		if (IsHovered)
		{
			// Fires on the left-button release, not the press, and only while hovered; marking the
			// input handled stops other nodes from also reacting to this click.
			if (@event is InputEventMouseButton inputEventMouseButton && inputEventMouseButton.Pressed == false && inputEventMouseButton.ButtonIndex == MouseButton.Left)
			{
				GetViewport().SetInputAsHandled();
				Pressed?.Invoke();
			}
		}
	}
}
