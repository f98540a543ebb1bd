/*
 * Shows the player's chosen card next to up to three generated offer cards and reports which card
 * the player ends up with. Initialize places the player card, builds offers from its sticker
 * count, wires every card's Selected event, then plays the appear animation with the idle
 * animation queued. Each frame, hovered cards are highlighted and the containers of unhovered
 * cards ease back to zero offset, while mouse wheel input shifts a hovered card's container
 * vertically. Declining plays an animation and then reports SelectedCard.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Godot;

/// <summary>
/// UI for the opponent offers of the card trade screen.
/// </summary>
[Tool]
public partial class CardTradeOpponents : Control
{
	[Export] public Control[] OpponentContainers;
	[Export] public Control PlayerContainer;

	[Export] public AnimationPlayer AnimationPlayer;

	[Export] public TextureButton DeclineButton;
	[Export] public TextureButton Cancel;

	/// <summary>
	/// Percent chance, checked against a roll of 1 to 100, that the second offer goes under
	/// PawCardControl and the paw visuals swap; 20 means rolls 1 to 20 enable it.
	/// </summary>
	[Export] public int PawChance0100 = 20;
	[Export] public Control PawEnable;
	[Export] public Control PawDisable;
	[Export] public Control PawCardControl;

	private const int OpponentCount = 3;

	public event Action<Card> CardSelected;
	public event Action CancelPressed;

	public Card SelectedCard { get; private set; }

	public void Appear()
	{
		AnimationPlayer.Play("CardTrade_Appear_Animation");
	}

	public void QueueIdle()
	{
		AnimationPlayer.Queue("CardTrade_Idle_Animation");
	}

	public override void _Ready()
	{
		if (Engine.IsEditorHint())
			return;

		DeclineButton.Pressed += OnDecline;
		Cancel.Pressed += OnCancelPressed;
	}

	private void OnCancelPressed()
	{
		CancelPressed?.Invoke();
	}

	/// <summary>
	/// Uses an "as" cast and callers dereference every result, so these containers are expected to
	/// hold only Card children.
	/// </summary>
	private IEnumerable<Card> GetAllCards()
	{
		foreach (var c in PlayerContainer.GetChildren())
			yield return c as Card;

		foreach (var container in OpponentContainers)
		{
			foreach (var c in container.GetChildren())
				yield return c as Card;
		}
	}

	public override void _Process(double delta)
	{
		foreach (var card in GetAllCards())
		{
			card.SetHighlighted(card.IsHovered);

			// if we had a scroll event, we don't want to reset that
			if (!card.IsHovered)
			{
				var parent = card.GetParent().GetParent<Control>();
				// Frame-rate independent smoothing: at a delta of 1/60 the factor is 1 - e^(-1/3),
				// about 0.28 of the remaining distance per frame.
				parent.Position = parent.Position.Lerp(Vector2.Zero,
					1.0f - Mathf.Exp(-20.0f * (float)delta));
			}
		}
	}

	public override void _Input(InputEvent @event)
	{
		if (@event is InputEventMouseButton { ButtonIndex: MouseButton.WheelUp or MouseButton.WheelDown, Pressed: true })
		{
			foreach (var card in GetAllCards())
			{
				if (card.IsHovered)
				{
					var scale = card.GetParent<Control>().GetGlobalScale();
					// by default, scroll offset is inverted
					int scrollOffset = ((InputEventMouseButton)@event).ButtonIndex == MouseButton.WheelDown
					?
					card.ScrollTranslateY
					:
					-card.ScrollTranslateY;
					var parent = card.GetParent().GetParent<Control>();
					// Dividing by the global scale turns the screen-space step into the
					// container's local units.
					parent.Position += new Vector2(0, scrollOffset) / scale;

					// Undoes the step if the card has slid out from under the cursor, so scrolling
					// halts at that point.
					if (!card.IsMouseOver())
						parent.Position -= new Vector2(0, scrollOffset) / scale;
				}
			}
		}
	}

	private void OnDecline()
	{
		CoroutineRunner.Run(RunDecline());
	}

	private IEnumerator RunDecline()
	{
		AnimationPlayer.Play("CardTrade_Decline_Animation");
		// Waits frame by frame for the animation to end, then reports SelectedCard, which is the
		// player's own card unless another card was picked.
		while (AnimationPlayer.IsPlaying())
			yield return null;

		CardSelected?.Invoke(SelectedCard);
	}

	public void Initialize(Card playerSelectedCard)
	{
		SelectedCard = playerSelectedCard;
		// An orphan card cannot be reparented, so it is added directly instead.
		if (playerSelectedCard.GetParent() != null)
		{
			playerSelectedCard.Reparent(PlayerContainer);
		}
		else
		{
			PlayerContainer.AddChild(playerSelectedCard);
		}
		playerSelectedCard.Position = Vector2.Zero;
		InitializeCard(playerSelectedCard);
		InitializeOpponents(playerSelectedCard.GetStickerCount());
		Appear();
		QueueIdle();
	}

	private void InitializeOpponents(int stickerCount)
	{
		var cardCount = OpponentCount;
		var cards = new List<Card>(CreateCards(cardCount, stickerCount));

		// Fills missing slots with one fewer sticker per pass. Example: with 2 stickers and only 1
		// unique offer, the next pass asks for 2 cards with 1 sticker. The loop ends once the
		// sticker count reaches 0.
		while (cards.Count < OpponentCount && stickerCount > 0)
		{
			cardCount = Mathf.Clamp(OpponentCount - cards.Count, 0, OpponentCount);
			stickerCount -= 1;
			if (stickerCount > 0)
			{
				var extraCardsLowerSticker = CreateCards(cardCount, stickerCount);
				cards.AddRange(extraCardsLowerSticker);
			}
		}

		bool pawEnabled = RunInfo.RNG.RandiRange(1, 100) <= PawChance0100;
		if (pawEnabled)
		{
			PawDisable.Visible = false;
			PawEnable.Visible = true;
		}

		for (int i = 0; i < Math.Min(OpponentCount, cards.Count); i++)
		{
			Card card = cards[i];
			// When the paw is active, the second slot is placed under PawCardControl instead of
			// OpponentContainers[1].
			if (i == 1 && pawEnabled)
			{
				PawCardControl.AddChild(card);
			}
			else
			{
				OpponentContainers[i].AddChild(card);
			}
			InitializeCard(card);
		}
	}

	private IEnumerable<Card> CreateCards(int cardCount, int stickerCount)
	{
		// Requests at least one sticker, so a count of 0 queries the same as 1.
		stickerCount = Math.Max(1, stickerCount);
		var cards = GameDb.DeckRepository.GetAllCardsWithUnlockedStickersOnly(stickerCount, RunInfo.Week).ToList();
		if (!cards.Any())
			yield break;

		// unique cards whenever possible
		var hashSet = new HashSet<string>();
		var hash = string.Empty;

		for (int i = 0; i < cardCount; i++)
		{
			CardData selectedCard = null;
			while (cards.Any())
			{
				int index = RunInfo.RNG.RandiRange(0, cards.Count - 1);
				selectedCard = cards[index];
				cards.RemoveAt(index);
				// Sorting by Item1 makes the same stickers in a different order produce the same
				// key.
				hash = string.Join("-", selectedCard.Stickers.OrderBy(s => s.Item1));

				// keep trying until we get something that hasn't been tried before
				if (hashSet.Add(hash))
					break;
			}
			// If the pool empties without a new key, the last drawn duplicate is still yielded.
			// Nothing is yielded only when the pool was already empty, so fewer than cardCount
			// cards can result.
			if (selectedCard != null)
			{
				yield return CardFactory.Create(selectedCard.CardBaseId, selectedCard.Stickers
					, isOwnedByPlayer: true);
			}
		}
	}

	private void InitializeCard(Card c)
	{
		c.SetEditMode(false);
		c.SetInputEnabled(true);
		c.SetSelectable(true);
		c.SetSelected(false);
		c.Visible = true;
		c.Selected += OnCardSelected;
	}

	private void OnCardSelected(Card card)
	{
		// Records the pick and clears every highlight before notifying listeners.
		SelectedCard = card;
		foreach (var c in GetAllCards())
			c.SetHighlighted(false);

		CardSelected?.Invoke(card);
	}
}
