using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class Game : Control, IEvent, IView
{
	/// <summary>
	/// Settles a round: each side's points damage the other, the lost stars explode, and the
	/// winner's leftover points become fav, multiplied by fever if it is active.
	/// </summary>
	private System.Collections.IEnumerator FavBattle()
	{
		// Each side's damage equals the other side's points, so both sides lose min(player, npc).
		// Example: player 5, npc 3 leaves the player 2 and the npc 0, and each loses 3.
		int opponentDamage = _npcFavPointBar.Points;
		int playerDamage = _playerFavPointBar.Points;

		int playerRemainingPoints = Mathf.Max(0, _playerFavPointBar.Points - opponentDamage);
		int npcRemainingPoints = Mathf.Max(0, _npcFavPointBar.Points - playerDamage);

		int playerLostPoints = _playerFavPointBar.Points - playerRemainingPoints;
		int npcLostPoints = _npcFavPointBar.Points - npcRemainingPoints;

		// Stars are removed from the end of the list. If a bar has fewer stars than points lost,
		// the start index clamps to 0 and every star goes.
		int playerRemainingStar = Math.Max(0, _playerFavPointBar.Stars.Count() - playerLostPoints);
		int npcRemainingStar = Math.Max(0, _npcFavPointBar.Stars.Count() - npcLostPoints);

		List<FavPoint> playerPointsToRemove = _playerFavPointBar.Stars.ToList().GetRange(playerRemainingStar, _playerFavPointBar.Stars.Count() - playerRemainingStar);
		List<FavPoint> npcPointsToRemove = _npcFavPointBar.Stars.ToList().GetRange(npcRemainingStar, _npcFavPointBar.Stars.Count() - npcRemainingStar);

		// Explosion count is the points each side loses, capped at 5. Past 5 stars, the loops
		// below reuse positions through the modulo. When either side has 0 points nobody loses
		// anything, so the loops never index the empty list.
		List<Vector2> explosionPoints = GenerateStarExplosionPositions(Math.Min(Math.Min(opponentDamage, playerDamage), 5));

		for (int i = 0; i < playerPointsToRemove.Count; i++)
		{
			FavPoint star = playerPointsToRemove[i];
			var scaleX = _playerFavPointBar.EnterBattleExplosionCurveAnimator.CurveScaleX.SampleBaked(1);
			var scaleY = _playerFavPointBar.EnterBattleExplosionCurveAnimator.CurveScaleY.SampleBaked(1);
			var scale = new Vector2(scaleX, scaleY);
			var offset = (_playerFavPointBar.DefaultStarSize * scale) / 2;
			_playerFavPointBar.EnterBattleExplosionCurveAnimator.Animate(star, explosionPoints[i % explosionPoints.Count] - offset);
		}

		for (int i = 0; i < npcPointsToRemove.Count; i++)
		{
			FavPoint star = npcPointsToRemove[i];
			var scaleX = _npcFavPointBar.EnterBattleExplosionCurveAnimator.CurveScaleX.SampleBaked(1);
			var scaleY = _npcFavPointBar.EnterBattleExplosionCurveAnimator.CurveScaleY.SampleBaked(1);
			var scale = new Vector2(scaleX, scaleY);
			var offset = (_npcFavPointBar.DefaultStarSize * scale) / 2;
			_npcFavPointBar.EnterBattleExplosionCurveAnimator.Animate(npcPointsToRemove[i], explosionPoints[i % explosionPoints.Count] - offset);
		}

		_playerFavPointBar.EnterBattleCurveAnimator.Animate(_playerFavPointBar, _playerFavBattleFocusPoint);
		_npcFavPointBar.EnterBattleCurveAnimator.Animate(_npcFavPointBar, _npcFavBattleFocusPoint);

		// Only the player's explosion animator is polled. Both sides start together with the same
		// kind of curve, so the npc's animation is taken to be finished at the same time.
		while (_playerFavPointBar.EnterBattleExplosionCurveAnimator.IsAnimating())
		{
			yield return null;
		}

		CreateStarExplosions(explosionPoints);

		// Both bars drain at once. Afterwards the winner holds exactly the point difference and
		// the loser holds 0.
		yield return CoroutineRunner.WaitAll(_playerFavPointBar.AddPoints(-opponentDamage), _npcFavPointBar.AddPoints(-playerDamage));

		// Determine who is the winner
		int npcPoints = _npcFavPointBar.Points;
		int playerPoints = _playerFavPointBar.Points;
		// On a tie neither character plays a result animation and no fav changes hands.
		if (npcPoints > playerPoints) // npc Win
		{
			_opponentCharacter.Play_Win();
			_playerCharacter.Play_Lost();
		}
		else if (playerPoints > npcPoints) // player win
		{
			// During a tutorial the opponent does not play its losing animation.
			if (!TutorialRunner.Running)
			{
				_opponentCharacter.Play_Lost();
			}
			_playerCharacter.Play_Win();
		}

		yield return this.WaitForSeconds(1.2f);

		// Battle Winner
		if (npcPoints != playerPoints)
		{
			// The winner's bar now holds pointDiff points.
			FavPointBar targetBar = playerPoints > npcPoints ? _playerFavPointBar : _npcFavPointBar;

			// Show fever animation
			if (FeverBar.FeverMultiplier != 1)
			{
				yield return ShowFeverAnimation();

				int pointDiff = Mathf.Abs(playerPoints - npcPoints);
				// Adds diff * (mult - 1) so the bar ends at diff * mult. Example: diff 2 with mult
				// 3 adds 4, taking the bar from 2 to 6.
				int points = pointDiff * FeverBar.FeverMultiplier - pointDiff;

				// Add fever battle points
				yield return targetBar.AddPoints(points);
				yield return HideFeverAnimation();

				_playerFavPointBar.ExitBattleCurveAnimator.Animate(_playerFavPointBar, _playerFavFocusPoint);
				_npcFavPointBar.ExitBattleCurveAnimator.Animate(_npcFavPointBar, _npcFavFocusPoint);

				// The sign carries the winner: positive when the player wins, negative when the
				// npc wins, scaled by fever.
				int favDiff = (playerPoints - npcPoints) * FeverBar.FeverMultiplier;
				yield return FavBar.AddFav(favDiff, targetBar.Stars);

				// Remove sub points from the winning character's stars
				int subPoints = targetBar.Points;
				// Takes the fever bonus back off the bar after the fav has been granted, returning
				// it to pointDiff.
				if (subPoints > pointDiff)
				{
					int finalSubPoints = subPoints - pointDiff;
					yield return targetBar.AddPoints(-finalSubPoints, animateSimultaneously: true);
				}
			}
			else
			{
				_playerFavPointBar.ExitBattleCurveAnimator.Animate(_playerFavPointBar, _playerFavFocusPoint);
				_npcFavPointBar.ExitBattleCurveAnimator.Animate(_npcFavPointBar, _npcFavFocusPoint);

				// Same signed difference as the fever branch, without the multiplier.
				yield return FavBar.AddFav(playerPoints - npcPoints, targetBar.Stars);
			}
		}
		else
		{
			_playerFavPointBar.ExitBattleCurveAnimator.Animate(_playerFavPointBar, _playerFavFocusPoint);
			_npcFavPointBar.ExitBattleCurveAnimator.Animate(_npcFavPointBar, _npcFavFocusPoint);
		}

		// Waits for both bars to return to their resting spots before the characters go idle.
		while (_playerFavPointBar.ExitBattleCurveAnimator.IsAnimating() || _npcFavPointBar.ExitBattleCurveAnimator.IsAnimating())
		{
			yield return null;
		}

		_playerCharacter.Play_Idle();
		_opponentCharacter.Play_Idle();
	}

	public List<Bug> GetBugs()
	{
		return _bugContainer.GetVisibleBugs();
	}

	public Control CreateCandy(Vector2 spawnLocation)
	{
		var instance = _candyScene.Instantiate<Control>();
		AddChild(instance);
		instance.GlobalPosition = spawnLocation;
		instance.ZIndex = 1000;

		return instance;
	}

	/// <summary>
	/// Spawns a temporary star that flies to the target and frees itself when it arrives.
	/// </summary>
	public void CreateStarAndAnimate(Vector2 spawnLocation, Control target)
	{
		var instance = _favPointScene.Instantiate<FavPoint>();

		instance.FavPointData = new FavPointData(); // Create a new data so that it doesn't play the sound effect everytime it is reinitialized.

		instance.Play_Appear();

		AddChild(instance);
		instance.GlobalPosition = spawnLocation;
		instance.ZIndex = 1000;

		BugsToStarsCurveAnimator.Animate(instance, target, onFinished: () => instance.QueueFree());
	}

	private void CreateStarExplosions(List<Vector2> explosionPoints)
	{
		PackedScene sceneStarExplosion = GD.Load<PackedScene>("res://Art/VFX/VFX_StarExplosion.tscn");
		foreach (var point in explosionPoints)
		{
			var objectInstance = sceneStarExplosion.Instantiate<VFX_StarExplosion>();
			var parent = _playerFavBattleFocusPoint.GetParent();
			parent.AddChild(objectInstance);
			// Inserts the explosion just below the battle focus point so the bars draw on top of
			// it.
			parent.MoveChild(objectInstance, _playerFavBattleFocusPoint.GetIndex() - 1); // Move it to be on the layer right below the favbattlepoint

			objectInstance.GlobalPosition = point;

			objectInstance.AutoDestroy = true;
			objectInstance.PlayAnimation();
		}

		// The sound plays once per battle, no matter how many explosions there are.
		if (explosionPoints.Count > 0)
		{
			MusicManager.PlaySound("Fav_Battle");
		}
	}

	/// <summary>
	/// Picks positions uniformly inside the explosion area's rectangle. An amount of 0 or less
	/// returns an empty list.
	/// </summary>
	public List<Vector2> GenerateStarExplosionPositions(int amount)
	{
		List<Vector2> results = new();
		for (int i = 0; i < amount; i++)
		{
			var x = _starExplosionArea.GlobalPosition.X + _starExplosionArea.Size.X * GD.Randf();
			var y = _starExplosionArea.GlobalPosition.Y + _starExplosionArea.Size.Y * GD.Randf();
			var explosionPoint = new Vector2(x, y);
			results.Add(explosionPoint);
		}

		return results;
	}

	private Vector2 RandomPointInsideUnitCircle()
	{
		float theta = GD.Randf() * 2.0f * Mathf.Pi;  // random angle
		// The square root spreads points evenly over the disc's area. Without it they would bunch
		// toward the centre.
		float r = Mathf.Sqrt(GD.Randf());

		return new Vector2(Mathf.Cos(theta), Mathf.Sin(theta)) * r;
	}

	private System.Collections.IEnumerator ShowFeverAnimation()
	{
		_vfxFever.SetNumber(FeverBar.FeverMultiplier);
		_vfxFever.Visible = true;

		_vfxFever.Play_Appear();

		while (_vfxFever.AnimationPlayer.IsPlaying())
		{
			yield return null;
		}
	}

	/// <summary>
	/// Only counters with a positive quantity take part, and they resolve one after another in list
	/// order.
	/// </summary>
	private System.Collections.IEnumerator ActivateVictoryActions()
	{
		var counters = GetCounters(Counter.AreaFlags.Player | Counter.AreaFlags.Global);
		foreach (var counter in counters)
		{
			if (counter.Quantity > 0)
			{
				if (counter.CounterResource is IVictoryResolvable counterResource)
				{
					yield return counterResource.VictoryResolvable();
				}
			}
		}
	}

	private System.Collections.IEnumerator ActivateEndOfRoundActions()
	{
		var counters = GetCounters(Counter.AreaFlags.Global);
		foreach (var counter in counters)
		{
			if (counter.Quantity > 0)
			{
				if (counter.CounterResource is IEndOfRoundResolvable counterResource)
				{
					yield return counterResource.EndOfRoundResolve_AfterFavBattle();
				}
			}
		}

		// After round ended
		if (RoundEnded != null)
		{
			// Each subscriber is enumerated separately. Invoking the multicast delegate directly
			// would return only the last handler's enumerator, so the other handlers' coroutines
			// would never run.
			foreach (var function in RoundEnded.GetInvocationList().Cast<Func<System.Collections.IEnumerator>>())
			{
				yield return function();
			}
		}
	}

	private System.Collections.IEnumerator ActivateStartOfTurnActions()
	{
		// The side whose turn it is gets its own counters plus the global ones.
		var areaFlags = _turn == Turn.Player ? Counter.AreaFlags.Player | Counter.AreaFlags.Global : Counter.AreaFlags.Opponent | Counter.AreaFlags.Global;
		var counters = GetCounters(areaFlags);

		// Chicken tokens evolve before any start-of-turn counter resolves.
		yield return EvolveChickenTokens(isPlayer: _turn == Turn.Player);

		foreach (var counter in counters)
		{
			if (counter.Quantity > 0) // Negative counts are for distabling the action
			{
				if (counter.CounterResource is IStartOfTurnResolvable counterResource)
				{
					yield return counterResource.StartOfTurnResolvable();
				}
			}
		}
	}

	private System.Collections.IEnumerator ActivateEndOfTurnAndRoundActions()
	{
		List<Card> cards = _turn == Turn.Player ? PlayerHand.Cards.ToList() : NPCHand.Cards.ToList();
		foreach (Card card in cards)
		{
			List<Card.StickerData> stickers = card.GetStickers().ToList();
			foreach (Card.StickerData effect in stickers)
			{
				// Holo bonus counters are dropped when the sticker ignores sticker effects.
				int holoBonusCount = effect.Sticker.Resource.IgnoreStickerEffects ? 0 : effect.HoloBonusCount;
				int totalCounters = effect.Count + holoBonusCount;

				if (effect.Sticker.Resource is IOnStickerEndTurnResolvable stickerEffect)
				{
					yield return stickerEffect.OnStickerEndTurnResolvable_Resolve(this, _turn == Turn.Player, totalCounters, card);
				}
			}
		}

		Counter.AreaFlags areaFlags = _turn == Turn.Player ? Counter.AreaFlags.Player | Counter.AreaFlags.Global : Counter.AreaFlags.Opponent | Counter.AreaFlags.Global;
		var counters = GetCounters(areaFlags);
		// The round ends on the second mover's turn: the player's turn when the opponent went
		// first, otherwise the opponent's turn.
		var isEndOfRound = (_opponentGoesFirst && _turn == Turn.Player) || (!_opponentGoesFirst && _turn == Turn.Opponent);
		foreach (var counter in counters)
		{
			if (counter.Quantity > 0)
			{
				if (counter.CounterResource is IEndOfTurnResolvable counterResource)
				{
					yield return counterResource.EndOfTurnResolve();
				}
			}
		}

		if (_turn == Turn.Player && PlayerTurnEnded != null)
		{
			foreach (var function in PlayerTurnEnded.GetInvocationList().Cast<Func<System.Collections.IEnumerator>>())
			{
				yield return function();
			}
		}
		else if (_turn == Turn.Opponent && OpponentTurnEnded != null)
		{
			foreach (var function in OpponentTurnEnded.GetInvocationList().Cast<Func<System.Collections.IEnumerator>>())
			{
				yield return function();
			}
		}

		// Invokes when round ended
		// Invoke both player and npc bound actors.
		if (isEndOfRound)
		{
			// At round end every area's counters resolve, not only the current side's.
			counters = GetCounters(Counter.AreaFlags.All);
			foreach (var counter in counters)
			{
				if (counter.Quantity > 0 && counter.CounterResource is IEndOfRoundResolvable counterResource)
				{
					yield return counterResource.EndOfRoundResolve_BeforeFavBattle();
				}
			}
		}
	}

	private void ResuffleDiscardDeckToDrawDeck(CardPile drawPile, CardPile discardPile)
	{
		// Shuffles first and clears last, so the draw pile receives the discard pile's cards in
		// their new order before the discard pile is emptied.
		discardPile.Shuffle();
		drawPile.AddCards(discardPile.Cards);
		discardPile.Clear();
	}

	/// <summary>
	/// Lists every card in play: both sides' piles and hands, cards under the focus point, and the
	/// hand under the draw point. The draw point must have a Hand as its first child.
	/// </summary>
	private IEnumerable<Card> GetAllCards()
	{
		foreach (var card in PlayerDraw.Cards)
		{
			yield return card;
		}

		foreach (var card in PlayerDiscard.Cards)
		{
			yield return card;
		}

		foreach (var card in PlayerHand.Cards)
		{
			yield return card;
		}

		foreach (var card in NPCDraw.Cards)
		{
			yield return card;
		}

		foreach (var card in NPCDiscard.Cards)
		{
			yield return card;
		}

		foreach (var card in NPCHand.Cards)
		{
			yield return card;
		}

		if (_cardFocusPoint != null)
		{
			foreach (var card in _cardFocusPoint.AllCards())
			{
				yield return card;
			}
		}

		var hand = PlayerDrawCardPoint.GetChild<Hand>(0);
		foreach (var card in hand.Cards)
		{
			yield return card;
		}
	}

	public void UpdateAllCardLabels()
	{
		foreach (var card in GetAllCards())
		{
			card.UpdateAllLabels();
		}
	}

	private System.Collections.IEnumerator HideFeverAnimation()
	{
		_vfxFever.Play_Disappear();

		while (_vfxFever.AnimationPlayer.IsPlaying())
		{
			yield return null;
		}
		_vfxFever.Visible = false;
	}

#if PLAYER_TURN_PROTOTYPE
	// An older form of the player's turn, kept out of the build: TurnUpdate runs StartTurnPlayer
	// (Game.PlayerTurn.cs), and this one calls a dozen members that exist nowhere.
	private System.Collections.IEnumerator PlayerTurn()
	{
		// Resets per-turn state before the turn popup appears.
		_playerGainedCandyDuringThisTurn = 0;

		_turn = Turn.Player;

		PlayerCard.Clear();
		UpdateAllCardCosts();
		PlayerWonThisTurn = false;
		// Records the fever multiplier at turn start for the four-to-one achievement checked in
		// PlayCard.
		_playerTurnStartFeverMult = FeverBar.FeverMultiplier;

		yield return _playerTurnChangePopup.Appear(_roundNumber);

		if (_roundNumber == 3)
		{
			yield return TutorialRunner.TryRun("Combat3-DrawingExtraCards", this);
		}
		if (_roundNumber == 4)
		{
			yield return TutorialRunner.TryRun("Combat4-4CandyAllowsYouToDrawExtraCard", this);
		}
		if (_roundNumber == 5)
		{
			yield return TutorialRunner.TryRun("Combat5-PlayCardsToAddFever", this);
		}
		if (_roundNumber == 6)
		{
			yield return TutorialRunner.TryRun("Combat6-MathCardsAreStronger", this);
		}
		if (_roundNumber == 7)
		{
			yield return TutorialRunner.TryRun("Combat7-CardEffectChoice", this);
		}
		if (_roundNumber >= 7)
		{
			yield return TutorialRunner.TryRun("Combat-7-Fever-1", this);
		}

		_playerCharacter.Play_Think();

		yield return AddCandy(_playerCandyEachTurn, false, true);

		yield return TutorialRunner.TryRun("Combat-1", this);

		yield return ActivateStartOfTurnActions();

		if (PlayerTurnStarted != null)
		{
			foreach (var function in PlayerTurnStarted.GetInvocationList().Cast<Func<System.Collections.IEnumerator>>())
			{
				yield return function?.Invoke();
			}
		}

		yield return TutorialRunner.TryRun("Combat-TurnTooltip", this);

		// The first station's opening rounds draw a fixed amount: 2 in round 1 and 3 in round 2.
		if (RunInfo.CurrentStationIndex == 0 && _roundNumber <= 2)
		{
			int cardsToDraw;
			switch (_roundNumber)
			{
				case 1:
					cardsToDraw = 2;
					break;
				case 2:
					cardsToDraw = 3;
					break;
				default:
					cardsToDraw = 2;
					break;
			}
			yield return DrawCards(cardsToDraw);
			yield return AddCandy(DrawCardPrice);
		}
		else
		{
			yield return DrawCards(PlayerDrawAmount);
			yield return AddCandy(DrawCardPrice);
		}

		// Loops until the hand is empty. Each pass either draws a card for candy or plays one
		// card.
		while (PlayerHand.Cards.Count() > 0)
		{
			while (CoroutineRunner.IsProcessingQueue)
			{
				yield return null;
			}
			yield return this.WaitForSeconds(0.2f);

			bool hasCardBeingPlayed = false;
			bool hasCardBeingDrawn = false;

			int offsetCount = 0;
			// Before round 6 the value passed as cards played this turn is raised by 1, which
			// affects the round-based tutorial check below.
			if (_roundNumber < 6) { offsetCount = 1; }

			// Tolerance is extra candy credited to early rounds when deciding whether the player
			// can still act. It is never added to the real candy count.
			int tolerance;
			switch (_roundNumber)
			{
				case 1: tolerance = 6; break;
				case 2: tolerance = 3; break;
				case 3: tolerance = 1; break;
				case 4: tolerance = 1; break;
				default: tolerance = 0; break;
			}

			// State when player can only play cards
			if (PlayerCandyBar.CandyCount + tolerance < 4 && PlayerHand.CountCold() <= 0)
			{
				// Offer help
				GD.Print("Cannot play card or draw card forcing end turn");
				yield return TutorialRunner.TryRun("Combat-NoValidMoves", this);
				yield return ForceEndTurn();
				_playerCharacter.Play_Idle();
				yield break;
			}

			// If we got candy and card, we might be able to play, so run.
			bool hasPlayerClickedCardOrCandy = false;
			var cardOrCandyButtonComponent = new CardOrCandyButtonComponent();
			yield return cardOrCandyButtonComponent.DisplayButton(PlayerHand.CountCold(),
				PlayerCandyBar.CandyCount + tolerance,
				PlayerHand.Cards,
				this,
				(selection) =>
				{
					// On card or candy selection made
					if (selection == CardOrCandyButtonComponent.CardOrCandySelection.Candy)
					{
						hasCardBeingDrawn = true;
						StartCoroutine(DrawCardForCandy());
						TutorialRunner.TriggerHighlightList.Add(TutorialHighlight.Trigger.CardOrCandySelection_Candy);
					}
					else
					{
						TutorialRunner.TriggerHighlightList.Add(TutorialHighlight.Trigger.CardOrCandySelection_Card);
					}

					hasPlayerClickedCardOrCandy = true;

					System.Collections.IEnumerator DrawCardForCandy()
					{
						// Runs the candy spend, the draw and the candy return together. The flag
						// clears only after all three finish, and the outer loop waits on that
						// flag.
						yield return CoroutineRunner.WaitAll(
							AddCandy(-DrawCardPrice),
							DrawCards(1, true, drawWithEffects: true),
							AddCandy(DrawCardPrice)
							);
						hasCardBeingDrawn = false;
					}
				});

			// Waits both for the click and for any draw started by it.
			while (hasCardBeingDrawn || !hasPlayerClickedCardOrCandy)
			{
				yield return null;
			}

			if (cardOrCandyButtonComponent.Selection == CardOrCandyButtonComponent.CardOrCandySelection.Candy)
			{
				// After a candy draw the loop restarts so the player chooses again.
				continue;
			}

			// Prepare card for releasing
			PlayerCard.Clear();

			int cardsPlayedThisRound;
			switch (_roundNumber)
			{
				case 1: cardsPlayedThisRound = 0 + offsetCount; break;
				case 2: cardsPlayedThisRound = 1 + offsetCount; break;
				case 3: cardsPlayedThisRound = 3 + offsetCount; break;
				case 4: cardsPlayedThisRound = 3 + offsetCount; break;
				default: cardsPlayedThisRound = 0 + offsetCount; break;
			}

			yield return TutorialRunner.TryRun("Combat-ClickingCards", this);

			if (cardsPlayedThisRound <= 0)
			{
				yield return TutorialRunner.TryRun("Combat4-EndRoundToRefreshCards", this);
			}

			if (RunInfo.CurrentStationIndex == 0)
			{
				yield return TutorialRunner.TryRun("Combat3-PopUpCards", this);
			}

			// drag card
			yield return TutorialRunner.TryRun("Combat-PlayCardDragOrDoubleClick", this);

			// This is a regular method with an out parameter, so cardToPlay is set before it is
			// played below.
			yield return WaitForValidCardPlay(hand: PlayerHand,
				candy: PlayerCandyBar.CandyCount,
				cardsPlayedInTurn: cardsPlayedThisRound,
				out Card cardToPlay);

			hasCardBeingPlayed = true;

			// The flag lets this loop wait until the card has fully resolved.
			StartCoroutine(PlayCardAndRelease());

			TutorialRunner.TriggerHighlightList.Add(TutorialHighlight.Trigger.CardPlayed);

			while (hasCardBeingPlayed)
			{
				yield return null;
			}

			System.Collections.IEnumerator PlayCardAndRelease()
			{
				yield return PlayCard(cardToPlay, true, Card.PlayCardMode.Normal);
				hasCardBeingPlayed = false;
			}
		}
		while (CoroutineRunner.IsProcessingQueue)
		{
			yield return null;
		}

		_playerCharacter.Play_Idle();
		_opponentCharacter.Play_Idle();

		yield return this.WaitForSeconds(0.2f);
		yield return ActivateEndOfTurnAndRoundActions();

		// Round 1 never discards, round 2 caps the hand at 4, and later rounds use the rule's
		// maximum hand size.
		int PlayerExcessTurnCardToDiscard;
		switch (_roundNumber)
		{
			case 1:
				PlayerExcessTurnCardToDiscard = 0;
				break;
			case 2:
				PlayerExcessTurnCardToDiscard = Mathf.Max(0, PlayerHand.Cards.Count() - 4);
				break;
			default:
				PlayerExcessTurnCardToDiscard = Mathf.Max(0, PlayerHand.Cards.Count() - GameDb.Rules.MaxHandSize);
				break;
		}

		yield return TutorialRunner.TryRun("Combat3-PopUpCards-2", this);
		if (PlayerExcessTurnCardToDiscard > 0)
		{
			yield return PlayerDiscardCards(count: PlayerExcessTurnCardToDiscard, maxCount: PlayerExcessTurnCardToDiscard);
		}

		yield return CheckForFeverDecrease();
		yield return ResetStreak(Source.Player);

		_turn = Turn.None;
	}
#endif

	private System.Collections.IEnumerator OpponentTurn()
	{
		GD.Print("Opponent Turn");

		_playerGainedCandyDuringThisTurn = 0;
		// Steal and candy counters are reset here and checked at the end of this turn, so they
		// count what happened during the opponent's turn.
		PlayerStoleCandyDuringThisTurn = 0;

		_turn = Turn.Opponent;

		yield return _opponentTurnChangePopup.Appear(_roundNumber);

		_opponentCharacter.Play_Think();

		yield return AddCandy(_opponentCandyEachTurn, false, true);

		yield return TutorialRunner.TryRun("Combat-1", this);

		yield return ActivateStartOfTurnActions();

		if (OpponentTurnStarted != null)
		{
			foreach (var function in OpponentTurnStarted.GetInvocationList().Cast<Func<System.Collections.IEnumerator>>())
			{
				yield return function?.Invoke();
			}
		}

		yield return DrawCardNPC(); // Initial draw

		// Besides the initial draw, the AI chooses either 1 candy or a second card.
		var action = _opponentAI.EvaluateCardOrCandySelection(this, NPCHand, NpcCandyBar.CandyCount);
		if (action == AIAgent.StartSelection.Candy)
		{
			yield return AddCandy(1, false, true);
		}
		else
		{
			yield return DrawCardNPC();
		}

		yield return this.WaitForSeconds(0.2f);

		int j = 0;
		while (true)
		{
			// j is the number of cards already played this turn and is passed to the AI. A null
			// result ends the loop.
			Card cardToPlay = _opponentAI.EvaluateCardToPlay(this, NPCHand, NpcCandyBar.CandyCount, j, true);

			if (cardToPlay == null) // When no card was valid to play
			{
				break;
			}

			// The opponent pays the cost here, before PlayCard.
			yield return AddCandy(-cardToPlay.CardCost.Cost, false, true);
			yield return PlayCard(cardToPlay, false, Card.PlayCardMode.Normal);

			yield return TutorialRunner.TryRun("Combat-Fever-1", this);
			yield return TutorialRunner.TryRun("Combat-Fever-2", this);

			j++;

			// A sticker can end the opponent's turn. The flag is cleared so it does not carry
			// over.
			if (StickerEndedTurnForOpponent)
			{
				StickerEndedTurnForOpponent = false;
				break;
			}
		}

		yield return WaitForCoroutineQueue();

		_playerCharacter.Play_Idle();
		_opponentCharacter.Play_Idle();

		yield return this.WaitForSeconds(0.2f);
		yield return ActivateEndOfTurnAndRoundActions();

		// Only hand size above the maximum is discarded.
		int NPCExcessTurnCardToDiscard = Mathf.Max(0, NPCHand.Cards.Count() - GameDb.Rules.MaxHandSize);
		if (NPCExcessTurnCardToDiscard > 0)
		{
			yield return NpcDiscardCards(null, NPCExcessTurnCardToDiscard, NPCExcessTurnCardToDiscard);
		}

		yield return CheckForFeverDecrease();
		yield return ResetStreak(Source.Opponent);

		_turn = Turn.None;

		if (_playerGainedCandyDuringThisTurn >= 20) { Achievement.Gain20OrMoreCandyInSingleTurn.Progress(); }

		// Achievement handling.
		if (PlayerStoleCandyDuringThisTurn >= 10) { Achievement.Steal10orMoreCandyDuringATurn.Progress(); }
	}

	private System.Collections.IEnumerator WaitForCoroutineQueue()
	{
		while (CoroutineRunner.IsProcessingQueue)
		{
			yield return null;
		}
	}

	private void LogPlayedCard(Card card, bool isPlayer, Card.PlayCardMode mode)
	{
		string prompt = isPlayer ? "Player" : "Opponent";
		prompt += $" playing {mode} card: ";
		foreach (var sticker in card.GetAllStickers())
		{
			prompt += "\n " + sticker.StickerId;
		}
		GD.Print(prompt);
	}

	private void LogDiscardedCard(Card card, bool isPlayer)
	{
		string prompt = isPlayer ? "Player" : "Opponent";
		prompt += " discarded card: ";
		foreach (var sticker in card.GetAllStickers())
		{
			prompt += "\n " + sticker.StickerId;
		}
		GD.Print(prompt);
	}

	/// <summary>
	/// Resolves a card and then, for normal plays only, raises played-card events, discards the
	/// card, and checks achievements.
	/// </summary>
	public System.Collections.IEnumerator PlayCard(Card card, bool isPlayer, Card.PlayCardMode mode)
	{
		LogPlayedCard(card, isPlayer, mode);
		// A queued card must be at the head of the queue, or this throws.
		if (_playCardsQueue.Contains(card))
		{
			if (_playCardsQueue.Dequeue() != card)
			{
				throw new Exception("unexpected dequeue");
			}
		}

		card.SetCardEffectIconVisibility(false);

		yield return ResolveCard(card, isPlayer, mode);

		// Non-normal modes only resolve effects. They do not raise events, discard the card, or
		// count as a play.
		if (mode != Card.PlayCardMode.Normal)
		{
			yield break;
		}

		if (isPlayer)
		{
			RunInfoStats.Data.CardsPlayed++;

			// Invoke player played card
			if (PlayerPlayedCard != null)
			{
				foreach (var function in PlayerPlayedCard.GetInvocationList().Cast<Func<Card, System.Collections.IEnumerator>>())
				{
					yield return function(card);
				}
			}
		}
		else
		{
			// Invoke opponent played card
			if (OpponentPlayedCard != null)
			{
				foreach (var function in OpponentPlayedCard.GetInvocationList().Cast<Func<Card, System.Collections.IEnumerator>>())
				{
					yield return function(card);
				}
			}
		}

		// Temp cards are not put into a discard pile.
		var isTemporaryCard = card.GetStickers().Any(s => s.Sticker.Resource is ITempCard);
		if (!isTemporaryCard) // do not discard the card if the card is a temp card. It should be deleted in the process.
		{
			var discardPile = isPlayer ? PlayerDiscard : NPCDiscard;
			discardPile.AddCard(card);
			card.ResetHoldableStates();
		}

		_cardPlayedThisTurn = true;

		while (CoroutineRunner.IsProcessingQueue)
		{
			yield return null;
		}


		// Requires a multiplier of 4 at the start of the player's turn and 1 after this card.
		if (_turn == Turn.Player && _playerTurnStartFeverMult == 4 && FeverBar.FeverMultiplier == 1)
		{
			Achievement.HaveFeverMultGoFromFourToOneDuringSingleTurn.Progress();
		}
	}

	/// <summary>
	/// May be reentered by nested plays. _cardBeingResolved holds the outermost card and the
	/// counter holds the nesting depth.
	/// </summary>
	private System.Collections.IEnumerator ResolveCard(Card card, bool isPlayer, Card.PlayCardMode mode)
	{
		// Update card hold pointers here
		if (_cardBeingResolved == null)
		{
			_cardBeingResolved = card;
			if (_isCardPlayBeingResolved != 0)
			{
				GD.PrintErr($"_isCardPlayBeingResolved is not 0. It's {_isCardPlayBeingResolved}.");
			}
		}

		// Must be balanced by the decrement at the end. The outermost card clears the pointer only
		// when the depth returns to 0.
		_isCardPlayBeingResolved++;

		var hand = isPlayer ? PlayerHand : NPCHand;
		var player = isPlayer ? _playerCharacter : _opponentCharacter;
		player.Play_PlayCard();
		var oppCharacter = isPlayer ? _opponentCharacter : _playerCharacter;
		bool countered = false;

		if (mode == Card.PlayCardMode.Normal)
		{
			// Counter ability
			var counters = isPlayer ? GetCounters(Counter.AreaFlags.Player | Counter.AreaFlags.Global)
										: GetCounters(Counter.AreaFlags.Opponent | Counter.AreaFlags.Global);

			// Only the first counter that accepts the card resolves it. A countered card skips its
			// own effects, the fever gain, and the disappear animation.
			foreach (var c in counters)
			{
				if (c.CounterResource is ICardCounterResolvable counterable)
				{
					if (counterable.CardCounterResolve(this, card, out var counterEnumerator))
					{
						_cardFocusPoint.UpdateProcess = !isPlayer;
						_cardFocusPoint.Scale = PlayerHand.Scale;
						_cardFocusPoint.AddCard(card);

						if (hand.Cards.Contains(card))
						{
							hand.RemoveCard(card);
						}

						card.SetHighlighted(false);

						// if it isnt animating, yield for an extra frame so the card has a chance to receive the animation
						yield return this.WaitForSeconds(isPlayer ? 0f : 0.3f);

						yield return counterEnumerator;

						_cardFocusPoint.UpdateProcess = true;
						countered = true;
						break;
					}
				}
			}
		}

		if (!countered)
		{
			oppCharacter.Play_Excited();
		}

		if (!isPlayer)
		{
			// Opponent cards appear from the opponent's side and grow from zero scale.
			card.GlobalPosition = _opponentCharacterPlayCardOrigin.GlobalPosition;
			card.Scale = Vector2.Zero;
		}

		if (!countered)
		{
			// Focus the card as it is being played.
			_cardFocusPoint.Scale = PlayerHand.Scale;
			_cardFocusPoint.AddCard(card);

			if (hand.Cards.Contains(card))
			{
				hand.RemoveCard(card);
			}

			card.SetHighlighted(false);
			card.Visible = true;

			// if it isnt animating, yield for an extra frame so the card has a chance to receive the animation
			yield return this.WaitForSeconds(isPlayer ? 0.1f : 0.3f);

			if (mode != Card.PlayCardMode.DiscardEffectsOnly)
			{
				card.Play_Appear_Animation();
			}


			// Waits until the card sits in the focus point and its appear animation has ended.
			while (!_cardFocusPoint.IsCardInFocus(card) || card.AnimationPlayer.IsPlaying())
			{
				yield return null;
			}

			OnCardSetInFocus?.Invoke(card);

			if (mode != Card.PlayCardMode.DiscardEffectsOnly)
			{
				card.Play_Focus_Animation();
				while (card.AnimationPlayer.IsPlaying())
				{
					yield return null;
				}
			}
		}

		// Snapshots taken before the effect so the differences below can pick a reaction text.
		var candyBefore = isPlayer ? PlayerCandyBar.CandyCount : NpcCandyBar.CandyCount;
		var totalFeverBefore = FeverBar.Fever;
		var cardsBefore = isPlayer ? PlayerHand.Cards.Count() : NPCHand.Cards.Count();

		// Calculate candy and fever earned from a card
		UpdateAllCardCosts();
		UpdateAllCardLabels();

		if (!countered)
		{
			if (mode == Card.PlayCardMode.Normal)
			{
				_playerCardsPlayedThisTurn++;
				if (_playerCardsPlayedThisTurn == 20) { Achievement.Play20OrMoreCardsInSingleTurn.Progress(); }
			}

			yield return card.Play(this, isPlayer, mode);
			UpdateAllCardCosts();
			UpdateAllCardLabels();
		}

		if (!countered && mode == Card.PlayCardMode.Normal)
		{
			// Each uncountered normal play adds 1 fever to the side that played it.
			yield return FeverBar.AddFever(1, isPlayer ? FeverBar.FeverSource.Player : FeverBar.FeverSource.Opponent);
		}

		if (!isPlayer)
		{
			yield return TutorialRunner.TryRun("Combat-CardClickOption", this);
			_hasInput = false;
			// When the continue-button setting is on, each opponent card waits for player input.
			while (GameSettings.Instance.CardContinueButton && !_hasInput)
			{
				yield return null;
			}
		}

		var candyAfter = isPlayer ? PlayerCandyBar.CandyCount : NpcCandyBar.CandyCount;
		var totalFeverAfter = FeverBar.Fever;
		var cardsAfter = isPlayer ? PlayerHand.Cards.Count() : NPCHand.Cards.Count();
		ObjectFocusPoint favFocusPoint = null;

		// Pick only the most interesting effect
		if (_cardFocusPoint.NonQueueStackSize <= 1)
		{
			VFX_Number_FavPoint cardFavCounter = GetActiveFavPointCounter();
			TextAnimation textAnimationInstance = null;

			var candyDiff = candyAfter - candyBefore;
			var feverDiff = totalFeverAfter - totalFeverBefore;
			var cardDiff = cardsAfter - cardsBefore;

			List<string> texts = new();

			// Thresholds are 3 or more candy, 20 or more fever, 3 or more cards, or 3 or more
			// stars. One text that met its threshold is picked at random.
			if (candyDiff >= 3)
			{
				var text = _candy3Texts.PickRandom();
				texts.Add(text);
			}

			if (feverDiff >= 20)
			{
				var text = _fever20Texts.PickRandom();
				texts.Add(text);
			}

			if (cardDiff >= 3)
			{
				var text = _draw3Texts.PickRandom();
				texts.Add(text);
			}

			bool attachTextToStars = false;
			if (cardFavCounter != null && cardFavCounter.FavCollection != null && cardFavCounter.FavCollection.Count >= 3)
			{
				var text = _star3Texts.PickRandom();
				texts.Add(text);
				attachTextToStars = true;
			}

			if (texts.Any())
			{
				int i = RunInfo.RNG.RandiRange(0, texts.Count - 1);
				var textAnimationEnumerator = PlayTextAnimation(card, texts[i], out textAnimationInstance);
				yield return textAnimationEnumerator;
			}

			favFocusPoint = isPlayer ? _playerFavFocusPoint : _npcFavFocusPoint;

			favFocusPoint.Scale = hand.Scale;
			// A null counter was never pooled, so there is nothing to move.
			if (cardFavCounter != null) // if was null, it wont be pooled
			{
				favFocusPoint.AddObject(cardFavCounter);
				cardFavCounter.Play_Disappear();
			}

			if (textAnimationInstance != null)
			{
				// Star texts travel with the fav counter and are freed with it. Other texts are
				// freed here.
				if (attachTextToStars)
				{
					favFocusPoint.AddObject(textAnimationInstance);
					textAnimationInstance.Play_Disappear();
				}
				else
				{
					textAnimationInstance.Play_Disappear();
					while (textAnimationInstance.AnimationPlayer.IsPlaying())
					{
						yield return null;
					}

					// Cannot attach text to new location. Dispose it now.
					textAnimationInstance.GetParent()?.RemoveChild(textAnimationInstance);
					textAnimationInstance.QueueFree();
				}
			}
		}
		// End - Pick only the most interesting effect

		if (mode != Card.PlayCardMode.DrawEffectsOnly && !countered)
		{
			card.Play_Disappear_Animation();
		}

		if (_cardFocusPoint.NonQueueStackSize <= 1 && !countered)
		{
			yield return CombineFavCountersOnScreen();
		}

		// Countered cards skip this wait because their disappear animation was never started.
		while (card.AnimationPlayer.IsPlaying() && !countered)
		{
			yield return null;
		}

		if (favFocusPoint != null)
		{
			while (!favFocusPoint.AreObjectsInFocus())
			{
				yield return null;
			}
			favFocusPoint.FreeObjects();
		}

		if (isPlayer)
		{
			_opponentCharacter.Play_Idle();
			_playerCharacter.Play_Think();
		}
		else
		{
			_opponentCharacter.Play_Think();
			_playerCharacter.Play_Idle();
		}

		_isCardPlayBeingResolved--;
		// Only the outermost card's completion clears the pointer.
		if (_cardBeingResolved.UniqueId == card.UniqueId)
		{
			_cardBeingResolved = null;
			if (_isCardPlayBeingResolved != 0)
			{
				GD.PrintErr($"set _cardBeingResolved = null. _isCardPlayBeingResolved is not 0. It's {_isCardPlayBeingResolved}.");
			}
		}
	}

	/// <summary>
	/// An iterator cannot have an out parameter, so this returns an enumerator directly. On a load
	/// failure it logs, sets the instance to null, and returns an empty enumerator.
	/// </summary>
	private System.Collections.IEnumerator PlayTextAnimation(Card card, string sceneName, out TextAnimation textAnimationInstance)
	{
		try
		{
			PackedScene packedScene = GD.Load<PackedScene>(sceneName);
			textAnimationInstance = packedScene.Instantiate<TextAnimation>();
			card.TextAnimationRoot.AddChild(textAnimationInstance);
			textAnimationInstance.Position = -textAnimationInstance.Size / 2;
			textAnimationInstance.Play_Appear();
			MusicManager.PlaySound("TextAnimation_Appear");
			return textAnimationInstance.WaitUntilFinished();
		}
		catch (Exception e)
		{
			GD.PrintErr(e);
			GD.PrintErr("Failure with text animation -> " + sceneName);
		}
		textAnimationInstance = null;
		return YieldNothing();
	}

	private System.Collections.IEnumerator YieldNothing()
	{
		yield break;
	}

	private System.Collections.IEnumerator CombineFavCountersOnScreen()
	{
		var isPlayer = _turn == Turn.Player;
		var favCounter = GetActiveFavPointCounter();
		if (favCounter != null)
		{
			var favPointBar = isPlayer ? _playerFavPointBar : _npcFavPointBar;
			yield return favPointBar.AddPoints(favCounter.FavCollection.FavPoints);
		}
		// Always clears the active counter, even when there was none to merge.
		_activeFavPointCounter = null;
	}

	/// <summary>
	/// Waits in game time, scaled by the game speed setting. With 0 seconds it returns without
	/// yielding a frame.
	/// </summary>
	private System.Collections.IEnumerator WaitForSeconds(float seconds)
	{
		double timer = 0;
		while (timer < seconds)
		{
			timer += CoroutineRunner.LastDelta * GameSettings.Instance.GameSpeed;
			yield return null;
		}
	}
}
