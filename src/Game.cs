using Godot;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[Tool]
[ScriptPath("res://Core/Game/Game.cs")]
public partial class Game : Control, IEvent, IView
{
	#region ExportVariables
	[Export]
	public FeverBar FeverBar;
	public FavBar FavBar;

	[Export]
	public CardPile PlayerDraw;
	[Export]
	public Hand PlayerHand;
	[Export]
	public CardPile PlayerDiscard;

	[Export]
	public CardPile NPCDraw;
	[Export]
	public CardPile NPCHand;
	[Export]
	public CardPile NPCDiscard;

	[Export]
	public Items PlayerItems;

	[Export]
	public Items OpponentItems;

	[Export]
	public Curve CardDrawPositionXCurve;
	[Export]
	public Curve CardDrawPositionYCurve;
	[Export]
	public Curve CardDrawScaleCurveX;
	[Export]
	public Curve CardDrawScaleCurveY;

	[Export]
	public Curve CardDrawRotationCurve;

	[Export]
	public Control PlayerDrawCardPoint;
	[Export]
	public Control OpponentDrawCardPoint;
	public CandyBar PlayerCandyBar { get; private set; }
	public CandyBar NpcCandyBar { get; private set; }

	public CurveAnimator BugsToStarsCurveAnimator;
	public CurveAnimator BugsToCandyCurveAnimator;
	public CurveAnimator CandyShareInCurveAnimator;
	public CurveAnimator CandyShareOutCurveAnimator;
	[Export]
	public Label RoundNumber;
	[Export]
	public BaseButton MenuButton;
	#endregion
	public Action<Card> OnCardSetInFocus;

	TextureRect _blur;
	public MessageCard MessageCard;
	DiscardSelection _discardSelection;
	CounterSelection _counterSelection;

	int _isCardPlayBeingResolved = 0;
	/// <summary>
	/// A card play counts as in progress while the counter is raised or a play coroutine is
	/// running; AreCardsBeingResolved also counts queued cards that have not started yet.
	/// </summary>
	public bool IsCardPlayBeingResolved => _isCardPlayBeingResolved > 0 || _playCardCoroutine != null;
	public bool AreCardsBeingResolved => _isCardPlayBeingResolved > 0 || _playCardsQueue.Count > 0;

	bool _cardPlayedThisTurn;

	FavPointBar _playerFavPointBar;
	FavPointBar _npcFavPointBar;

	bool _initialized = false;

	public EndTurnButton EndTurnButton;

	Turn _turn;
	PlayerTurnPhase _playerTurnPhase;
	bool _allowReturnFromEndTurnDiscard;
	CardOrCandyPopup _turnStartPopup;

	MatchWinScreen _matchWinScreen;
	MatchLoseScreen _matchLoseScreen;

	Character _playerCharacter;
	Character _opponentCharacter;

	BugContainer _bugContainer;
	Card _cardBeingResolved;

	CardFocusPoint _cardFocusPoint;

	ObjectFocusPoint _itemFocusPoint;
	ObjectFocusPoint _playerFavFocusPoint;
	ObjectFocusPoint _npcFavFocusPoint;
	ObjectFocusPoint _playerFavBattleFocusPoint;
	ObjectFocusPoint _npcFavBattleFocusPoint;

	Control _starExplosionArea;
	FeverAnimation _vfxFever;
	VFX_Number_FavPoint _activeFavPointCounter;

	PackedScene _favPointScene;
	PackedScene _candyScene;
	PackedScene _vfxDragonFire;
	PackedScene _vfxBlackHole;

	Card _hoveredCard;

	IButton _backButton;

	int _opponentCandyEachTurn;
	int _playerCandyEachTurn;

	Control _opponentCharacterPlayCardOrigin;
	Control _playerDiscardHandPoint;

	public OpponentData Opponent;

	Control _background;
	Control _opponentPortrait;
	Control _playerPortrait;

	int _chain;

	FishTank _fishTank;
	SuddenShowdown_Start _suddenShowdownStart;
	SuddenShowdown_Countdown _suddenShowdownCountdown;
	BattleStart _battleStartPopup;
	TurnChangePopup _playerTurnChangePopup;
	TurnChangePopup _opponentTurnChangePopup;
	Queue<Card> _playCardsQueue;
	AIAgent _opponentAI;
	int _playerIsDiscardingCards = 0;
	/// <summary>
	/// Counter rather than bool so nested discard flows (a discard triggered while another is open)
	/// keep the flag raised until the outermost one finishes.
	/// </summary>
	bool IsPlayerDiscardingCards => _playerIsDiscardingCards > 0;
	/// <summary>
	/// Derived from the round number alone, so it turns on at the configured start round and stays
	/// on for every later round.
	/// </summary>
	public bool IsSuddenShowdown => _roundNumber >= GameDb.Rules.SuddenShowdownStartRound;
	int _roundNumber;

	Coroutine _endDialogueCoroutine;
	Coroutine _playCardCoroutine;
	bool _hasInput; // We must consume the input from Global Game as well, but only once per game tick

	int _playerTurnStartFeverMult;
	bool _wasOnePointAwayFromLosing;
	bool _playerHasLostFavThisGame;
	Dictionary<TokenKey, int> _playerTurnTokenChangeTracker;
	int _playerCardsPlayedThisTurn;
	int _playerGainedCandyDuringThisTurn;
	public int PlayerStoleCandyDuringThisTurn;
	public int PlayerStoleCardsDuringThisMatch;
	int _opponentStarsRemovedDuringPlayerTurn;
	public bool StickerEndedTurnForOpponent;

	public event Action GameInitialized; // this is a workaround because the game sometimes gets initialized before its events could be subscribed against

	public event Func<CounterResource, int, Source, (IEnumerator counterCoroutine, InterceptAddCountersResult result)> InterceptAddCounters;

	public event Func<Card, IEnumerator> PlayerPlayedCard;
	public event Func<Card, IEnumerator> OpponentPlayedCard;
	public event Func<IEnumerator> PlayerDidNotPlayCardThisTurn;
	public event Func<IEnumerator> OpponentDidNotPlayCardThisTurn;
	public event Func<IEnumerator> GameStarted;
	public event Action PlayerRequestedPlaySuccesfully;
	public event Action PlayerPlayedCardSuccesfully;
	public event Func<IEnumerator> RoundEnded;
	public event Func<IEnumerator> StartingHandsAreDrawn;
	public event Func<IEnumerator> PlayerTurnStarted;
	public event Func<IEnumerator> OpponentTurnStarted;
	public event Func<IEnumerator> PlayerTurnEnded;
	public event Func<IEnumerator> OpponentTurnEnded;
	public event Func<Card, IEnumerator> PlayerDrawedCard;
	public event Func<Card, IEnumerator> NPCDrawedCard;
	public event Func<Card, IEnumerator> PlayerDiscardedCard;
	public event Func<Card, IEnumerator> OpponentDiscardedCard;
	public event Func<int, IEnumerator> PlayerGainedCandy;
	public event Func<int, IEnumerator> NPCGainedCandy;
	public event Action EventCompleted;

	public override void _Ready()
	{
		if (Engine.IsEditorHint()) return;

		_playerTurnTokenChangeTracker = new();

		MenuButton.Pressed += OnMenuButtonPressed;

		DevConsole.SetContext(this);

		FavBar = this.GetNode<FavBar>("%FavBar");

		MapCounterAreas();
		MapFieldEffects();

		if (PlayerDraw is VisualCardPile Visualdraw)
		{
			Visualdraw.SetGameReference(this);
		}

		if (PlayerDiscard is VisualCardPile VisualPlayerDiscard)
		{
			VisualPlayerDiscard.SetGameReference(this);
		}

		if (NPCHand is VisualCardPile VisualNpcHand)
		{
			VisualNpcHand.SetGameReference(this);
		}

		if (NPCDiscard is VisualCardPile VisualNpcDiscard)
		{
			VisualNpcDiscard.SetGameReference(this);
		}

		if (NPCDraw is VisualCardPile VisualNPCDraw)
		{
			VisualNPCDraw.SetGameReference(this);
		}


		MessageCard = GetNode("%Message_Card") as MessageCard;
		MessageCard.Visible = false;

		BackButton += OnBackButtonPressed;

		PlayerCandyBar = GetNode("%CandyBar") as CandyBar;
		NpcCandyBar = GetNode("%CandyBar2") as CandyBar;

		_blur = GetNode("%Blur") as TextureRect;

		EndTurnButton = GetNode("%EndTurnButton") as EndTurnButton;
		EndTurnButton.SetDisable(true);
		EndTurnButton.Pressed += () => EndPlayerTurn(true);

		_matchWinScreen = GetNode("%MatchWinScreen") as MatchWinScreen;
		_matchWinScreen.Button.Pressed += OnEventCompleted;

		_matchLoseScreen = GetNode("%MatchLoseScreen") as MatchLoseScreen;
		_matchLoseScreen.BackButton.Pressed += OnEventCompleted;

		_bugContainer = GetNode("%BugContainer") as BugContainer;
		_fishTank = GetNode("%FishTank") as FishTank;

		_playerCharacter = GetNode("%PlayerCharacter") as Character;
		_playerCharacter.Play_Idle();
		_playerPortrait = GetNode<Control>("%Portrait_Character_1");
		_opponentPortrait = GetNode<Control>("%Portrait_Character_2");

		_opponentCharacter = GetNode("%OpponentCharacter") as Character;
		_opponentCharacter.Play_Idle();

		_starExplosionArea = GetNode("%StarExplosionArea") as Control;

		_cardFocusPoint = GetNode("%PlayedCardFocusPoint") as CardFocusPoint;
		_itemFocusPoint = GetNode("%ItemFocusPoint") as ObjectFocusPoint;
		_playerFavPointBar = GetNode("%FavPointBar_Player") as FavPointBar;
		_npcFavPointBar = GetNode("%FavPointBar_Opponent") as FavPointBar;
		_playerFavFocusPoint = GetNode("%PlayerFavFocusPoint") as ObjectFocusPoint;
		_npcFavFocusPoint = GetNode("%NPCFavFocusPoint") as ObjectFocusPoint;
		_playerFavBattleFocusPoint = GetNode("%PlayerFavBattleFocusPoint") as ObjectFocusPoint;
		_npcFavBattleFocusPoint = GetNode("%NPCFavBattleFocusPoint") as ObjectFocusPoint;

		_discardSelection = GetNode("%DiscardSelection") as DiscardSelection;
		_discardSelection.Visible = false;
		_counterSelection = GetNode("%CounterSelection") as CounterSelection;
		_counterSelection.Visible = false;

		_playerDiscardHandPoint = GetNode<Control>("%PlayerDiscardHandPoint");
		_opponentCharacterPlayCardOrigin = GetNode<Control>("%OpponentCharacterPlayCardOrigin");

		BugsToStarsCurveAnimator = GetNode("%BugsToStarsCurveAnimator") as CurveAnimator;
		BugsToCandyCurveAnimator = GetNode("%BugsToCandyCurveAnimator") as CurveAnimator;
		CandyShareInCurveAnimator = GetNode("%CandyShareInCurveAnimator") as CurveAnimator;
		CandyShareOutCurveAnimator = GetNode("%CandyShareOutCurveAnimator") as CurveAnimator;

		_vfxFever = GetNode("%VfxFever") as FeverAnimation;
		_vfxFever.Visible = false;

		_favPointScene = GD.Load<PackedScene>("res://Core/FavPoint/FavPoint.tscn");
		_candyScene = GD.Load<PackedScene>("res://Core/CandyBar/Candy.tscn");
		_vfxDragonFire = GD.Load<PackedScene>("res://Art/VFX/VFX_Dragon_Fire.tscn");
		_vfxBlackHole = GD.Load<PackedScene>("res://Art/VFX/VFX_BlackHole.tscn");

		_playerFavFocusPoint.GlobalPosition = _playerFavPointBar.GlobalPosition + (_playerFavPointBar.Size / 2);
		_npcFavFocusPoint.GlobalPosition = _npcFavPointBar.GlobalPosition + (_npcFavPointBar.Size / 2);

		FeverBar.FeverChanged += OnFeverChanged;

		InitBattleAndTurnStartPopups();
		InitCardOrCandyPopup();

		if (!_initialized)
		{
			PlayerHand.CardAdded += OnPlayerHandCardAdded;
			PlayerHand.CardRemoved += OnPlayerHandCardRemoved;
		}

		UpdateCounterContainerVisuals();

		_initialized = true;
	}

	private void OnMenuButtonPressed()
	{
		StartScene.Instance.TogglePauseMenu();
	}

	private IEnumerator OnFeverChanged(int feverDiff)
	{
		UpdateAllCardCosts();
		yield break;
	}

	public override void _Process(double delta)
	{
		if (Engine.IsEditorHint()) return;

		// Highlight cards that player can play
		Card hoveredCard = null;
		for (int i = 0; i < PlayerHand.Cards.Count; i++)
		{
			var card = PlayerHand.Cards[i];
			// Highlight only during the player's play phase and only while the card sits over the
			// play area.
			card?.SetHighlighted(_turn == Turn.Player && _playerTurnPhase == PlayerTurnPhase.PlayCards && card.IsOverPlayArea);

			// A dragged card always wins; otherwise the first hovered card in hand order is taken.
			if (card.IsBeingDragged || (card.IsHovered && hoveredCard == null))
			{
				hoveredCard = card;
			}
		}
		HandleCatEffectVisuals(hoveredCard);

		// Cost visualization
		if (hoveredCard == null)
		{
			PlayerCandyBar.VisualizeCardCost(0);
		}
		else if (_hoveredCard != hoveredCard && _playerTurnPhase != PlayerTurnPhase.Discard)
		{
			PlayerCandyBar.VisualizeCardCost(hoveredCard.CardCost.Cost);
		}

		_hoveredCard = hoveredCard;

		UpdateCounterContainerVisuals();
	}

	private void UpdateCounterContainerVisuals()
	{
		// Only touches visibility when the setting and the bug container disagree; the bug
		// container stands in for all token containers, so they must be kept in sync here.
		if (_bugContainer.Visible == !GameSettings.Instance.ReduceTokenVisuals) return;

		_bugContainer.Visible = !GameSettings.Instance.ReduceTokenVisuals;
		_fishTank.Visible = !GameSettings.Instance.ReduceTokenVisuals;
		foreach (var flowerContainer in _flowerContainers)
		{
			flowerContainer.Visible = !GameSettings.Instance.ReduceTokenVisuals;
		}
	}

	public override void _Input(InputEvent @event)
	{
		if (Engine.IsEditorHint()) return;
		if (DevConsole.Instance.IsOpen) return;

		if (@event is InputEventMouseButton mouse)
		{
			if (mouse.Pressed && mouse.ButtonIndex == MouseButton.Left)
			{
				if (!PauseMenu.IsPauseMenuOpen)
				{
					// Mouse clicks while the pause menu is open are not recorded as game input,
					// but still advance dialogue.
					_hasInput = true;
				}

				DialogueRunner.Advance();
			}
		}

		// Space ends the turn only when the end-turn button is enabled, so it obeys the same
		// gating as clicking the button.
		if (!EndTurnButton.Disabled)
		{
			if (@event is InputEventKey keyEvent)
			{
				if (keyEvent.Pressed)
				{
					if (keyEvent.Keycode == Key.Space)
					{
						EndPlayerTurn(true);
					}
				}
			}
		}
	}

	private void HandleCatEffectVisuals(Card card)
	{
		FieldEffect_CatPaw catEffect = (FieldEffect_CatPaw)_specialFieldEffects[SpecialFieldEffectType.CatPaw];

		bool showCat = GetCounterCountOfType<CatCounter>(Counter.AreaFlags.Global | Counter.AreaFlags.Player) > 0;
		// True when the cat's stalk state matches whether the card is being dragged, i.e. the cat
		// is already showing the right animation for the current card.
		bool stalkingActiveCardState = catEffect.AnimationState == FieldEffect_CatPaw.State.Stalk == (card != null && card.IsBeingDragged);
		bool cardTargetSwitched = catEffect.TargetCard != card;

		// Nothing changed since last frame, so skip the rest to avoid restarting the cat animation
		// every frame.
		if (!cardTargetSwitched && stalkingActiveCardState)
		{
			return;
		}

		if (_playerTurnPhase != PlayerTurnPhase.PlayCards) return;

		bool hasCatchCounter = catEffect.AnimationState == FieldEffect_CatPaw.State.Catch;
		// With more than one cat counter, a catch still leaves a cat, so the effect icon stays
		// visible on the card.
		bool hasEnoughCounters = GetCounterCountOfType<CatCounter>(Counter.AreaFlags.Global | Counter.AreaFlags.Player) > 1;
		bool showEffectIconOnCard = hasCatchCounter && !hasEnoughCounters;

		foreach (var pCard in PlayerHand.Cards)
		{
			pCard.SetCardEffectIconVisibility(showCat && card == pCard && (card.IsBeingDragged || card.IsHovered) && !showEffectIconOnCard);
		}

		// Once the cat is catching or a play resolves, the cat animation is left alone so it is
		// not cut off by hover or drag updates.
		if (IsCardPlayBeingResolved || catEffect.AnimationState == FieldEffect_CatPaw.State.Catch)
		{
			return;
		}

		catEffect.Visible = showCat;

		if (card != null && showCat)
		{
			if (card.IsBeingDragged)
			{
				catEffect.OnDrag(card);
			}
			else if (card.IsHovered)
			{
				catEffect.OnHover(card);
			}
		}
		else
		{
			catEffect.OnNoCardSelected();
		}
	}

	public IEnumerator Mulligan(bool isPlayer)
	{
		if (isPlayer)
		{
			// Pending card plays are dropped first so queued cards return to being hand cards that
			// can be mulliganed.
			ClearPlayCardQueue();
		}

		Card cardBeingResolved = _cardFocusPoint.GetTopCard();
		// Wait till all stickers are transformed and effects done playing
		while (cardBeingResolved != null && cardBeingResolved.GetStickers().Any(x => x.Sticker.AnimationPlayer.IsPlaying() || cardBeingResolved.GetStickerEffects().Any(e => e.AnimationPlayer.IsPlaying())))
		{
			yield return null;
		}

		// With no cards in hand or queue there is nothing to mulligan, so no redraw happens
		// either.
		if (isPlayer && !GetPlayerHandAndPlayQueueCards().Any())
		{
			yield break; // Cannot discard
		}

		yield return this.WaitForSeconds(0.1f);

		if (isPlayer)
		{
			// Focused cards are hidden before the selection screen opens; all disappear animations
			// start together, then each one is awaited.
			foreach (var card in _cardFocusPoint.AllCards())
			{
				card.Play_Disappear_Animation();
			}

			foreach (var card in _cardFocusPoint.AllCards())
			{
				while (card.AnimationPlayer.IsPlaying())
				{
					yield return null;
				}
				card.Visible = false;
			}

			_playerIsDiscardingCards++;
			int discardCount = 0;
			// Any number from zero to the whole hand may be discarded; the callback counts them so
			// the same number is redrawn.
			yield return PlayerHandDiscardCards(
				c => { discardCount++; },
				Utu.Tr("GAME_MULLIGAN_TITLE"),
				0,
				PlayerHand.Cards.Count(),
				null,
				true
			);
			_playerIsDiscardingCards--;
			yield return DrawCards(true, discardCount);
		}
		else
		{
			// The opponent gets the same 0..hand-size range, and its AI decides how many to throw
			// back.
			int discardCount = 0;
			yield return NpcDiscardCards(
				c => { discardCount++; },
				0,
				NPCHand.Cards.Count());
			yield return DrawCards(false, discardCount);
		}

	}

	public IEnumerator DiscardCards(
		Action<Card> onDiscard,
		bool isPlayer,
		StickerEffectResource stickerEffectResource = null,
		int stickerQuantity = 0,
		int discardMin = 0,
		int discardMax = 0,
		List<Card> cardSelection = null,
		bool inverseSelection = false)
	{
		if (isPlayer)
		{
			ClearPlayCardQueue();
		}

		// Unlike Mulligan, this assumes a card is in focus; the sticker wait dereferences it
		// without a null check.
		Card cardBeingResolved = _cardFocusPoint.GetTopCard();
		// Wait till all stickers are transformed and effects done playing
		while (cardBeingResolved.GetStickers().Any(x => x.Sticker.AnimationPlayer.IsPlaying() || cardBeingResolved.GetStickerEffects().Any(e => e.AnimationPlayer.IsPlaying())))
		{
			yield return null;
		}

		// Without an explicit selection the discard draws from hand and play queue, so an empty
		// hand ends the discard early.
		if (isPlayer && cardSelection == null && !GetPlayerHandAndPlayQueueCards().Any())
		{
			yield break; // Cannot discard
		}

		if (isPlayer && cardSelection != null && !cardSelection.Any())
		{
			yield break; // Cannot discard
		}
		yield return this.WaitForSeconds(0.1f);

		if (isPlayer)
		{
			// The turn phase is saved because the discard screen changes it; it is restored only
			// if it is still the player's turn afterwards.
			var playerTurnPhaseBefore = _playerTurnPhase;
			_playerIsDiscardingCards++;

			foreach (var card in _cardFocusPoint.AllCards())
			{
				card.Play_Disappear_Animation();
			}

			foreach (var card in _cardFocusPoint.AllCards())
			{
				while (card.AnimationPlayer.IsPlaying())
				{
					yield return null;
				}
				card.Visible = false;
			}

			if (cardSelection == null)
			{
				yield return PlayerHandDiscardCards(onDiscard, stickerEffectResource, stickerQuantity, discardMin, discardMax, cardBeingResolved, null, false);
			}
			else
			{
				yield return PlayerDiscardCardsFromSelection(onDiscard, stickerEffectResource, stickerQuantity, discardMin, discardMax, cardBeingResolved, cardSelection, inverseSelection);
			}

			_playerIsDiscardingCards--;
			if (_turn == Turn.Player)
			{
				_playerTurnPhase = playerTurnPhaseBefore;
				EndTurnButton.SetDisable(false);
			}
		}
		else
		{
			yield return NpcDiscardCards(onDiscard, discardMin, discardMax, cardSelection);
		}
	}

	private IEnumerator NpcDiscardCards(Action<Card> onDiscard, int discardMin, int discardMax, List<Card> cards = null)
	{
		HashSet<Card> cardsToDiscard = new();

		// The AI may pick from a given selection or the whole hand; cards it picks are removed
		// from hand only if they are actually there.
		var aiResult = _opponentAI.EvaluateCardsToDiscard(this, cards ?? NPCHand.Cards.ToList(), discardMin, discardMax);
		if (aiResult != null)
		{
			foreach (Card card in aiResult)
			{
				cardsToDiscard.Add(card);
				if (NPCHand.Cards.Contains(card))
				{
					NPCHand.RemoveCard(card);
				}
			}
		}
		else
		{
			// Fallback ordering: cards with discard effects first, then cheapest first.
			var discardable = cards != null ? cards.OrderByDescending(c => c.HasDiscardEffects()).ThenBy(c => c.CardCost.Cost).ToArray() : NPCHand.Cards.OrderByDescending(c => c.HasDiscardEffects()).ThenBy(c => c.CardCost.Cost).ToArray();
			// First pass takes only cards that gain from discarding or have nothing to resolve, up
			// to discardMin; discardMax is not consulted here.
			for (int i = 0; i < discardable.Length && cardsToDiscard.Count < discardMin; i++)
			{
				Card card = discardable[i];
				if ((card.HasDiscardEffects() || !card.HasResolvableEffects()) && cardsToDiscard.Add(card) && cards == null)
				{
					NPCHand.RemoveCard(card);
				}
			}
			// If that was not enough, a second pass fills up to discardMin with any card;
			// HashSet.Add skips cards already chosen.
			if (cardsToDiscard.Count < discardMin)
			{
				discardable = cards != null ? cards.OrderByDescending(c => c.HasDiscardEffects()).ThenBy(c => c.CardCost.Cost).ToArray() : NPCHand.Cards.OrderByDescending(c => c.HasDiscardEffects()).ThenBy(c => c.CardCost.Cost).ToArray();
				for (int i = 0; i < discardable.Length && cardsToDiscard.Count < discardMin; i++)
				{
					Card card = discardable[i];
					if (cardsToDiscard.Add(card) && cards == null)
					{
						NPCHand.RemoveCard(card);
					}
				}
			}
		}

		GD.Print("NPC Discarding cards");
		foreach (var card in cardsToDiscard)
		{
			// Discard effects resolve before the card reaches the discard pile.
			if (card.HasDiscardEffects())
			{
				yield return PlayCard(card, false, Card.PlayCardMode.DiscardEffectsOnly);
			}

			NPCDiscard.AddCard(card);
			onDiscard?.Invoke(card);
			card.ResetHoldableStates();

			LogDiscardedCard(card, false);

			if (OpponentDiscardedCard != null)
			{
				// Each handler is run in turn and its coroutine awaited, so listeners resolve
				// sequentially instead of at once.
				foreach (Func<Card, IEnumerator> ev in OpponentDiscardedCard.GetInvocationList().Cast<Func<Card, IEnumerator>>())
				{
					yield return ev?.Invoke(card);
				}
			}

		}
	}

	private IEnumerator PlayerDiscardCardsFromSelection(
		Action<Card> onDiscard,
		StickerEffectResource stickerEffectResource,
		int stickerQuantity,
		int discardMin,
		int discardMax,
		Card cardBeingResolved,
		List<Card> cards,
		bool inverseSelection = false)
	{
		PlayerHand.ShowCards(true);
		_discardSelection.Visible = true;
		_discardSelection.ResetView();

		_discardSelection.DiscardDescription = TextIcon.ReplaceImageSize(stickerEffectResource.GetDiscardDescription(stickerQuantity, cards, PlayerHand.Cards.Count(), 82), 82);
		_discardSelection.EffectDescription = $"[center]{(cards.Count == 0 ? TextIcon.ReplaceImageSize(stickerEffectResource.GetDiscardEffectDescription(stickerQuantity, cards, 50), 50) : TextIcon.ReplaceImageSize(stickerEffectResource.GetDiscardEffectDescriptionAfterSelection(stickerQuantity, cards, 50), 50))}[/center]";

		_discardSelection.PickAmount = 0;

		// The loop body runs at least once with an empty list: it shows the picker, gathers picks,
		// and repeats until the count lies within discardMin..discardMax and is non-zero.
		while ((cards.Count < discardMin || cards.Count > discardMax) || cards.Count == 0)
		{
			_discardSelection.Button.Disabled = true;
			UpdateAllCardCosts();
			// Token visuals are forced reduced while cards are moved to the pile and the player's
			// setting is restored afterwards.
			bool previousReduceVisuals = GameSettings.Instance.ReduceTokenVisuals;
			foreach (Card pcard in cards)
			{
				GameSettings.Instance.ReduceTokenVisuals = true;
				// The card whose effect triggered the discard is never moved to the pile here,
				// even if selected.
				if (pcard == cardBeingResolved)
				{
					continue;
				}
				LogDiscardedCard(pcard);
				yield return PlayerDiscard.AddCardWithDelay(pcard);
				onDiscard?.Invoke(pcard);
				pcard.Visible = false;
				// Discarded cards drop their candy value as they leave.
				DropCandyValue(pcard, PlayerCandyBar.GetRequiredCandyDrop(pcard));
				pcard.ResetHoldableStates();
				GameDb.AchievementTracker.IncrementCodexEntry(CardDbId.BasicDiscardSticker);
			}
			GameSettings.Instance.ReduceTokenVisuals = previousReduceVisuals;

			yield return AdvanceAllAreasTokenDiscard(PlayerDiscard);

			OnCounterChanged();
			yield return PlayerDiscardPile_RemoveLowestCounterToken();
			// Fresh list each round; picks from the previous pass have already been discarded
			// above.
			cards = new List<Card>();
			_discardSelection.PickAmount = 0;
			PlayerHand.ShowCards(true);
			// Selection only runs during the player's turn; if the turn ends, the loop exits with
			// whatever was picked.
			while (_turn == Turn.Player)
			{
				var validCards = GetPlayerHandAndPlayQueueCards().Where(x => stickerEffectResource.IsDiscardable(x, this));
				List<Card> selectableCards;
				if (!inverseSelection)
				{
					selectableCards = validCards.ToList();
				}
				else
				{
					// With inverse selection, already picked cards are taken out of the
					// candidates.
					selectableCards = validCards.Except(cards).ToList();
				}
				// Too few eligible cards to reach the minimum ends selection early.
				if (selectableCards.Count() < discardMin)
				{
					break;
				}
				// A negative discardMax means no upper limit.
				if (discardMax >= 0 && cards.Count() >= discardMax)
				{
					break;
				}

				_discardSelection.Button.Disabled = cards.Count() < discardMin || cards.Count() > discardMax;

				foreach (var card in validCards)
				{
					card?.SetHighlighted(card.IsOverPlayArea);
				}
				if (_discardSelection.AllowCancel)
				{
					_discardSelection.Button.Visible = false;
				}
				IEnumerable<Card> allSelectableCards = selectableCards;
				if (!GetPlayerHandAndPlayQueueCards().Any())
				{
					_discardSelection.Button.Visible = true;
				}
				else
				{
					foreach (var card in validCards)
					{
						card?.SetHighlighted(card.IsOverPlayArea);
					}

					_itemFocusPoint.GetFocusCard(out var focusCard);
					// A card held in the item focus point is also selectable alongside hand cards.
					allSelectableCards = selectableCards.Concat(focusCard is Card ? new Card[] { (Card)focusCard } : new Card[0]);

					foreach (var card in allSelectableCards)
					{
						card?.SetHighlighted(card.IsOverPlayArea);
					}

					if (_discardSelection.AllowCancel)
					{
						_discardSelection.Button.Visible = cards.Count == 0;
					}
				}

				// Besides normal candidates, an over-play-area card counts only while nothing has
				// been picked yet.
				var hoveredCard = allSelectableCards.FirstOrDefault(x => x.IsHovered && (selectableCards.Contains(x) || (!cards.Any() && x.IsOverPlayArea)));
				VisualizeStickerCardCost(stickerEffectResource, stickerQuantity, ref hoveredCard, cards);


				if (Input.IsActionJustPressed("Mouse_Left") && allSelectableCards.Any(x => (selectableCards.Contains(x) || (!cards.Any() && x.IsOverPlayArea)) && x.IsHovered))
				{
					// add card to discard queue
					cards.Add(hoveredCard);

					// The selection panel flips one slot per picked card until it matches the pick
					// count, with a sound for each.
					while (_discardSelection.PickAmount < cards.Count)
					{
						SfxController.Instance.PlayUI(Audio.SFX.UI.CardKeepSelect);
						_discardSelection.FlipNext();
					}
					stickerEffectResource.PlayDiscardStickersAnimations(cardBeingResolved, stickerQuantity, cards);
					_discardSelection.DiscardDescription = TextIcon.ReplaceImageSize(stickerEffectResource.GetDiscardDescription(stickerQuantity, cards, PlayerHand.Cards.Count(), 82), 82);
					_discardSelection.EffectDescription = $"[center]{TextIcon.ReplaceImageSize(stickerEffectResource.GetDiscardEffectDescriptionAfterSelection(stickerQuantity, cards, 50), 50)}[/center]";

					yield return cardBeingResolved.AddStickerOnTopCard(stickerEffectResource);
					yield return this.WaitForSeconds(0.1f);

				}
				else if (cardBeingResolved != null &&
					cards.Any(card => cardBeingResolved.GetStickers().Any(sticker => sticker.Sticker.AnimationState != StickerAnimationToken.Idle) ||
						  cardBeingResolved.GetStickerEffects().Any(sticker => sticker.AnimationState != StickerEffectAnimationToken.Idle)))
				{
					PlayerHand.ShowCards(false);
					while (cardBeingResolved.GetStickers().Any(sticker => sticker.Sticker.AnimationState != StickerAnimationToken.Idle) ||
							cardBeingResolved.GetStickerEffects().Any(sticker => sticker.AnimationState != StickerEffectAnimationToken.Idle))
					{
						_discardSelection.Button.Disabled = true;
						yield return null;
					}
					_discardSelection.Button.Disabled = false;
					PlayerHand.ShowCards(true);
					stickerEffectResource.ResetDiscardStickersAnimations(cardBeingResolved);
				}
				yield return null;
			}
			stickerEffectResource.ResetDiscardStickersAnimations(cardBeingResolved);
			// Waits for any dragged hand card to be released before the next pass.
			while (PlayerHand.Cards.Any(x => x.IsBeingDragged))
			{
				yield return null;
			}
		}
		_discardSelection.Visible = false;
	}

	private IEnumerator PlayerHandDiscardCards(Action<Card> onDiscard, string title, int discardMin, int discardMax, Action onCancel, bool allowCancel)
	{
		// Title-only variant: the description is the given text, with no sticker effect text.
		yield return PlayerHandDiscardCards(onDiscard, (stickerQuantity, cardsToDiscard, discardMin, discardMax) =>
			{
				_discardSelection.DiscardDescription = TextIcon.ReplaceImageSize(title, 82);
				_discardSelection.EffectDescription = string.Empty;

				_discardSelection.Button.Disabled = cardsToDiscard.Count < discardMin || cardsToDiscard.Count > discardMax;
			}, 0, discardMin, discardMax, null, onCancel, allowCancel);
	}

	private IEnumerator PlayerHandDiscardCards(
		Action<Card> onDiscard,
		StickerEffectResource stickerEffectResource,
		int stickerQuantity,
		int discardMin,
		int discardMax,
		Card cardBeingResolved,
		Action onCancel,
		bool allowCancel)
	{
		// Queued plays are cleared so those cards come back into the hand for discarding.
		ClearPlayCardQueue();
		yield return PlayerHandDiscardCards(onDiscard, (stickerQuantity, cardsToDiscard, discardMin, discardMax) =>
				{
					_discardSelection.DiscardDescription = TextIcon.ReplaceImageSize(stickerEffectResource.GetDiscardDescription(stickerQuantity, cardsToDiscard, PlayerHand.Cards.Count(), 82), 82);
					_discardSelection.EffectDescription = $"[center]{(cardsToDiscard.Count == 0 ? TextIcon.ReplaceImageSize(stickerEffectResource.GetDiscardEffectDescription(stickerQuantity, cardsToDiscard, 50), 50) : TextIcon.ReplaceImageSize(stickerEffectResource.GetDiscardEffectDescriptionAfterSelection(stickerQuantity, cardsToDiscard, 50), 50))}[/center]";

					_discardSelection.Button.Disabled = cardsToDiscard.Count < discardMin || cardsToDiscard.Count > discardMax;
				}, stickerQuantity, discardMin, discardMax, cardBeingResolved, onCancel, allowCancel);
	}

	public IEnumerator DiscardAllCards(bool isPlayer, System.Action<Card> onDiscard = null)
	{
		if (isPlayer)
		{
			var playerTurnPhaseBefore = _playerTurnPhase;

			_playerIsDiscardingCards++;
			// Any count from zero to the full hand is allowed, with cancel disabled.
			yield return PlayerHandDiscardCards(onDiscard, "", 0, PlayerHand.Cards.Count, null, false);
			_playerIsDiscardingCards--;

			if (_turn == Turn.Player)
			{
				_playerTurnPhase = playerTurnPhaseBefore;
				EndTurnButton.SetDisable(false);
			}
		}
		else
		{
			// The opponent may discard anywhere from none to its whole hand, as its AI or fallback
			// decides.
			yield return NpcDiscardCards(onDiscard, 0, NPCHand.Cards.Count, null);
		}
	}
}
