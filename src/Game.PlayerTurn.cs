/*
 * Runs the player's side of a battle as coroutines. StartTurnPlayer resets the per-turn counters,
 * applies start-of-turn candy and effects, draws a card and waits for a card-or-candy choice. It
 * then pumps the play-card queue each frame until the phase reaches EndTurn and all plays have
 * finished, and forces a discard down to the hand-size limit; cancelling that discard re-enters
 * the play loop. CounterSelection and DiscardCardsFromHand are interactive prompts that hook UI
 * events and yield until the player confirms or cancels. Confirmed discards flow into
 * DiscardSelectedCards, which runs discard effects and the PlayerDiscardedCard subscribers one
 * card at a time.
 */
using Godot;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class Game : Control, IEvent, IView
{	
	#region structs

	#pragma warning disable 169, 1591 // Remove annoying warning messages
	
	/// <summary>
	/// Struct to allow counter areas to have a clean key in a dictionary.
	/// </summary>
	private struct TokenKey
	{
		/// <summary>
		/// Paired with TokenId, so the same token id in different areas gives distinct keys;
		/// default struct equality compares both fields.
		/// </summary>
		public Counter.Area Area;
		public string TokenId;
	}

	/// <summary>
	/// The play loop in StartTurnPlayer sets PlayCards on each pass, and DiscardCardsFromHand sets
	/// Discard; the wait loop exits only once the phase is EndTurn.
	/// </summary>
	public enum PlayerTurnPhase
	{
		None,
		SelectCardOrCandy,
		PlayCards,
		Discard,
		SelectTokens,
		EndTurn,
	}
	
	public enum Source
	{
		GlobalEffect,
		Player,
		Opponent
	}

	public enum Turn
	{
		None,
		Player,
		Opponent
	}

	#endregion
	
	#region turn start (and turn end) functions

	public IEnumerator StartTurnPlayer()
	{
		// Counters are reset before the first yield so the achievement checks at the end of the
		// turn count only this turn's gains, steals and removed stars.
		_playerGainedCandyDuringThisTurn = 0;
		PlayerStoleCandyDuringThisTurn = 0;
		_opponentStarsRemovedDuringPlayerTurn = 0;
		_turn = Turn.Player;
		_playerTurnPhase = PlayerTurnPhase.None;
		_playerTurnTokenChangeTracker.Clear();
		_playerCardsPlayedThisTurn = 0;
		_playerTurnStartFeverMult = FeverBar.FeverMultiplier;
		yield return _playerTurnChangePopup.Appear(_roundNumber);
		
		yield return ActivateStartOfTurnActions();
		
		//Player ability or token triggers
		yield return AddCandy(_playerCandyEachTurn, true, true);

		//Start of turn effects -- e.g. "Frosty Escape" the 1st time is played in battle.
		if (PlayerTurnStarted != null)
		{
			// Each subscriber is invoked and yielded separately, in subscription order, because
			// invoking a multicast Func directly would return only the last subscriber's
			// enumerator.
			foreach(Func<IEnumerator> action in PlayerTurnStarted.GetInvocationList().Cast<Func<IEnumerator>>()) 
			{
				yield return action();
			}
		}

		GD.Print("Player Turn");
		//Force opponent card order into ascending order 
		//(they use same order and flow)
		yield return TutorialRunner.TryRun("Combat-ForceDeckOrder", this);

		//Draw for the player
		yield return DrawCardsPlayer(1);

		//Player chooses: select a card to play OR play 1 candy
		yield return WaitForPlayerToChooseCandyOrCard();
		// The override covers only the tutorial steps below and is replaced right after them.
		TutorialRunner.CardPlayPhaseMessageOverride = Utu.Tr("MESSAGECARD_NOTYET");
		
		yield return TutorialRunner.TryRun("Combat-2", this);
		yield return TutorialRunner.TryRun("Combat-Candy", this);
		yield return TutorialRunner.TryRun("Combat-Counter-1", this);
		TutorialRunner.CardPlayPhaseMessageOverride = Utu.Tr("");

		//Player plays cards
		while (true)
		{
			// The loop comes back here when the end-of-turn discard is cancelled, returning the
			// phase to PlayCards so the player can keep playing.
			_playerTurnPhase = PlayerTurnPhase.PlayCards;
			_playerCharacter.Play_Think();
			yield return TutorialRunner.TryRun("Combat-Counter-2", this);
			EndTurnButton.SetDisable(false);
			yield return TutorialRunner.TryRun("Combat-Item", this);
			yield return TutorialRunner.TryRun("Combat-End", this);
			yield return TutorialRunner.TryRun("Combat-PlayCard", this);
			yield return TutorialRunner.TryRun("Combat-EndTurn", this);
			// During a tutorial run one more concurrently processing coroutine is tolerated before
			// the turn is allowed to end.
			int maxProcessingCount = (TutorialRunner.IsOnTutorialRun) ? 2 : 1;
			// The turn waits until the phase is EndTurn, no more than maxProcessingCount
			// coroutines run, the queue is empty and no card-play coroutine is pending; the
			// condition is rechecked every frame.
			while (_playerTurnPhase != PlayerTurnPhase.EndTurn ||
			       CoroutineRunner.ProcessingCount > maxProcessingCount ||
			       _playCardsQueue.Any() || _playCardCoroutine != null)
			{
				// Dropping the finished coroutine reference is what lets the wait condition above
				// become false.
				if (_playCardCoroutine != null && _playCardCoroutine.HasCompleted)
				{
					_playCardCoroutine = null;
				}

				// TryPeek leaves the card at the head of the queue; cost and labels are refreshed
				// first so the play request uses current values.
				if (!IsCardPlayBeingResolved && _playCardsQueue.TryPeek(out Card card))
				{
					card.UpdateCardCost(this, true);
					card.UpdateAllLabels();
					OnPlayerRequestPlay(card);
				}
				yield return null;
			}

			EndTurnButton.SetDisable(true);
			_playerCharacter.Play_Idle();
			_opponentCharacter.Play_Idle();

			//Force play all cards in queue
			if (_playCardsQueue.Any())
			{
				ClearPlayCardQueue();
			}

			//Discard excess cards in hand.
			int cardsToDiscard = PlayerHand.Cards.Count() - RunInfo.MaxHandSize;
			if (cardsToDiscard > 0)
			{
				bool cancelled = false;
				yield return PlayerHandDiscardCards(null, Utu.Tr("GAME_DISCARDDOWNTOHANDSIZE", RunInfo.MaxHandSize), cardsToDiscard,
					cardsToDiscard, () => cancelled = true,
					_allowReturnFromEndTurnDiscard);
				// A cancelled discard restarts the play loop; after a confirmed one,
				// _allowReturnFromEndTurnDiscard is set true.
				if (cancelled)
					continue;
				_allowReturnFromEndTurnDiscard = true;
			}

			break;
		}

		//Activate end of turn effects.
		yield return ActivateEndOfTurnAndRoundActions();

		//Decrease fever if needed.
		yield return CheckForFeverDecrease();
		
		//Player turn reset
		yield return ResetStreak(Source.Player);
		_turn = Turn.None;
		_playerTurnTokenChangeTracker.Clear();

		// Achievements
		if (_playerGainedCandyDuringThisTurn >= 20)
		{
			Achievement.Gain20OrMoreCandyInSingleTurn.Progress();
		}
		if (PlayerStoleCandyDuringThisTurn >= 10)
		{
			Achievement.Steal10orMoreCandyDuringATurn.Progress();
		}
		if (_opponentStarsRemovedDuringPlayerTurn >= 100)
		{
			Achievement.Clear100OrMoreStarsFromOpponentSingleTurn.Progress();
		}
	}	
	#endregion

	#region to-user-ui query and interactions

	public IEnumerator CounterSelection(int max, Counter.AreaFlags areaFlags, string title, Func<CounterResource, System.Collections.IEnumerator> onSelected, int min = -1, Func<CounterResource,bool> canRemoveCheck = null)
	{
		// Returns at once when no counter matches areaFlags, before any UI is shown or handler is
		// hooked.
		List<Counter> counters = GetCounters(areaFlags);

		if (counters.Count == 0)
			yield break;

		yield return HidePlayedCards();
		
		_counterSelection.Visible = true;
		_counterSelection.Title = title;
		bool completed = false;
		// Cancel is hidden only when min equals max; with the default min of -1 it shows for any
		// non-negative max.
		_counterSelection.CancelButton.Visible = min != max;
		
		void OnClick()
		{
			completed = true;
		}

		_counterSelection.CancelButton.Pressed += OnClick;
		_counterSelection.OnDiscardPressed += OnClick;
		int selectedCounters = 0;
		Coroutine selectionCoroutine = null;
		void OpenSelection(Counter counter)
		{
			//If we are doing something;
			if (selectionCoroutine != null)
			{
				// A click while the previous onSelected coroutine is still running is ignored, so
				// selections resolve one at a time.
				if (selectionCoroutine.HasCompleted == false) return;
			}

			// Empty counters and ones rejected by canRemoveCheck are not counted toward max.
			if (counter.CounterResource.Quantity == 0)
			{
				return;
			}

			if (canRemoveCheck != null && !canRemoveCheck(counter.CounterResource))
				return;

			//Count the selection
			selectedCounters++;
			
			//Add counter to highlight panel
			Vector2 oldPosition = counter.GlobalPosition;
			Vector2 oldSize = counter.Size;
			counter.GetParent().RemoveChild(counter);
			_counterSelection.AddCounter(counter, oldPosition, oldSize);
			
			selectionCoroutine = CoroutineRunner.Run(onSelected(counter.CounterResource), this);

			//Once we've chosen enough cards, close the selection
			if (selectedCounters >= max)
			{
				completed = true;
			}
		}

		foreach (Counter counter in counters)
		{
			counter.OnClick += OpenSelection;
		}

		while (!completed)
		{
			yield return null;
		}
		
		// Handlers are unhooked before waiting, so clicks during the last selection coroutine have
		// no effect.
		_counterSelection.CancelButton.Pressed -= OnClick;
		_counterSelection.OnDiscardPressed -= OnClick;
		foreach (Counter counter in counters)
		{
			counter.OnClick -= OpenSelection;
		}

		while (selectionCoroutine != null && !selectionCoroutine.HasCompleted)
		{
			yield return null;
		}
		
		_counterSelection.Hide();

		yield return ShowPlayedCards();
	}

	/// <summary>
	/// Moves the hand to the discard point, lets the player select cards to discard,
	/// then moves the hand back and resolves the discarded cards.
	/// </summary>
	private IEnumerator DiscardCardsFromHand(Action<Card> onDiscard, int stickerQuantity, int discardMin, int discardMax,
		Action<int, List<Card>, int, int> updateDescriptions, Action onCancel, bool allowCancel)
	{
		// Cleared by the discard button; the wait loop also exits when cancelled is set.
		bool waitForSelection;
		bool cancelled = false;
		List<Card> cardsToDiscard;

		void OnCancelPressed()
		{
			cancelled = true;
			onCancel();
		}

		// Toggles membership, so clicking a selected card deselects it; descriptions are refreshed
		// with the current list after every change.
		void OnSelectionChanged(Card card)
		{
			if (cardsToDiscard.Contains(card))
				cardsToDiscard.Remove(card);
			else
				cardsToDiscard.Add(card);
			updateDescriptions(stickerQuantity, cardsToDiscard, discardMin, discardMax);
		}

		void OnDiscardPressed()
		{
			waitForSelection = false;
		}

		// Queued plays are cleared and the phase set to Discard before the prompt, with end turn
		// disabled.
		ClearPlayCardQueue();
		_playerTurnPhase = PlayerTurnPhase.Discard;
		EndTurnButton.SetDisable(true);
		_discardSelection.Button.Text = Utu.Tr("DISCARDSELECTION_DISCARD");
		waitForSelection = true;
		cardsToDiscard = new List<Card>();
		PlayerHand.HasControlOverOwnPosition = false;

		//Move the hand towards the discard point
		Vector2 handPosition = PlayerHand.GlobalPosition;
		Vector2 discardPosition = _playerDiscardHandPoint.GlobalPosition;
		// With more than 7 cards the discard target is shifted by DeckViewOffsetY.
		if (PlayerHand.Cards.Count() > 7)
		{
			discardPosition.Y += PlayerHand.DeckViewOffsetY;
		}
		Vector2 moveOffset = discardPosition - handPosition;
		Vector2 hoverOffset = PlayerHand.HoverOffset;
		Vector2 normalViewHoverOffset = PlayerHand.NormalViewHoverOffset;
		float duration = 0.2f;
		float elapsed = 0f;
		while (elapsed < duration)
		{
			yield return null;
			// Elapsed is clamped to the duration, so the last frame evaluates the easing at
			// exactly t = 1 and the hand lands on the target.
			elapsed = Mathf.Min(elapsed + (float)GetProcessDeltaTime(), duration);
			float t = Mathf.Min(1f, elapsed / duration);
			PlayerHand.GlobalPosition = handPosition + moveOffset * EaseInOutBack.Eval(t);
		}

		// Hover offsets are raised during selection; the values saved before the move are restored
		// after the hand returns.
		PlayerHand.HoverOffset = new Vector2(PlayerHand.HoverOffset.X, -150f);
		PlayerHand.NormalViewHoverOffset = new Vector2(PlayerHand.NormalViewHoverOffset.X, -15f);
		_discardSelection.Visible = true;
		cancelled = false;
		// Cancel is offered only when allowed and a callback exists to report it.
		_discardSelection.CancelButton.GetParentControl().Visible = allowCancel && onCancel != null;
		if (onCancel != null)
		{
			_discardSelection.CancelButton.Pressed += OnCancelPressed;
		}
		updateDescriptions(stickerQuantity, cardsToDiscard, discardMin, discardMax);
		PlayerHand.SetCardsSelectable(true);
		foreach (Card card in PlayerHand.Cards)
		{
			card.SelectionChanged += OnSelectionChanged;
		}
		_discardSelection.OnDiscardPressed += OnDiscardPressed;

		//Wait for the player to confirm or cancel
		while (waitForSelection && !cancelled)
		{
			yield return null;
		}

		_discardSelection.OnDiscardPressed -= OnDiscardPressed;
		_discardSelection.Visible = false;
		foreach (Card card in PlayerHand.Cards)
		{
			card.SelectionChanged -= OnSelectionChanged;
		}

		yield return WaitForSeconds(0.1f);

		if (!cancelled)
		{
			// onDiscard runs for every selected card before any card leaves the hand.
			foreach (Card card in cardsToDiscard)
			{
				onDiscard?.Invoke(card);
			}
		}

		// All selected cards are deselected either way; only on confirm are they removed from the
		// hand, and those with discard effects are parked at the focus point.
		for (int i = cardsToDiscard.Count - 1; i >= 0; i--)
		{
			Card card = cardsToDiscard[i];
			card.SetSelected(false);
			card.SetSelectable(false);
			if (!cancelled)
			{
				PlayerHand.RemoveCard(card);
				if (card.HasDiscardEffects())
				{
					_cardFocusPoint.AddCard(card, false);
					card.Play_Focus_Animation();
				}
			}
		}
		PlayerHand.SetCardsSelectable(false);

		//Move the hand back
		duration = 0.2f;
		elapsed = 0f;
		while (elapsed < duration)
		{
			yield return null;
			elapsed = Mathf.Min(elapsed + (float)GetProcessDeltaTime(), duration);
			float t = Mathf.Min(1f, elapsed / duration);
			// Mirrors the outward tween, subtracting the same eased offset from the discard
			// position.
			PlayerHand.GlobalPosition = discardPosition - moveOffset * EaseInOutBack.Eval(t);
		}

		PlayerHand.HoverOffset = hoverOffset;
		PlayerHand.NormalViewHoverOffset = normalViewHoverOffset;
		PlayerHand.HasControlOverOwnPosition = true;

		foreach (Card card in _cardFocusPoint.AllCards())
		{
			card.Visible = true;
			card.Play_Focus_Animation();
		}

		// Waits until every focused card has finished its animation before the discards resolve.
		foreach (Card card in _cardFocusPoint.AllCards())
		{
			while (card.AnimationPlayer.IsPlaying())
			{
				yield return null;
			}
		}

		// On cancel the selected cards stay in the hand and nothing is discarded.
		if (cancelled)
			yield break;

		yield return DiscardSelectedCards(cardsToDiscard);
	}

	/// <summary>
	/// Each card, in list order, runs its discard effects through PlayCard in DiscardEffectsOnly
	/// mode, goes to the discard pile with holdable states reset, and then awaits each
	/// PlayerDiscardedCard subscriber before the next card starts.
	/// </summary>
	private IEnumerator DiscardSelectedCards(List<Card> cardsToDiscard)
	{
		foreach (Card card in cardsToDiscard)
		{
			card.SetSelected(false);
			card.SetSelectable(false);
			if (card.HasDiscardEffects())
			{
				yield return PlayCard(card, true, Card.PlayCardMode.DiscardEffectsOnly);
			}

			PlayerDiscard.AddCard(card);
			card.ResetHoldableStates();
			if (PlayerDiscardedCard != null)
			{
				foreach (Func<Card, IEnumerator> action in PlayerDiscardedCard.GetInvocationList().Cast<Func<Card, IEnumerator>>())
				{
					yield return action?.Invoke(card);
				}
			}
		}
	}
	#endregion
}
