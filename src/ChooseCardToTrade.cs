/*
 * Shows the player's run cards in a hand so one can be picked for trading, and reports the outcome
 * through two events. Initialize fills the hand and subscribes each card. The first card press
 * unsubscribes every card, so only one selection is raised.
 */
using Godot;
using System;

[Tool]
public partial class ChooseCardToTrade : Control
{
	[Export] public Hand Hand;

	[Export] public TextureButton Cancel;
	public event Action CancelPressed;
	public event Action<Card> CardSelected;
	public Card SelectedCard { get; private set; }

	public override void _Ready()
	{
		// As a tool script this also runs in the editor, where the button is not wired.
		if (Engine.IsEditorHint()) return;

		Cancel.Pressed += OnCancelPressed;
	}

	public void Initialize()
	{
		Hand.CardsAreHidden = false;
		Hand.AddCards(RunInfo.PlayerCards);

		foreach (Card c in Hand.Cards)
		{
			c.SetEditMode(false);
			c.SetInputEnabled(true);
			c.SetSelectable(true);
			c.Play_Default_Animation();
			c.Visible = true;
			c.Pressed += OnCardPressed;
		}
	}
	
	private void OnCancelPressed() => CancelPressed?.Invoke();

	private void OnCardPressed(Card card)
	{
		foreach (Card c in Hand.Cards)
		{
			c.Pressed -= OnCardPressed;
		}
		
		SelectedCard = card;
		CardSelected?.Invoke(SelectedCard);
	}
}
