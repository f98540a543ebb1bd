/*
 * Runs one card battle between the player and an opponent as a Godot Control. It holds the piles,
 * hands, candy and fever bars, focus points and popups, and exposes coroutine events that other
 * code hooks into. _Ready looks up the scene nodes and wires signals. Each frame, _Process
 * highlights playable cards, previews the hovered card's cost and drives the cat paw effect, while
 * _Input turns a left click or Space into game input. The discard flows (Mulligan, DiscardCards,
 * DiscardAllCards) are IEnumerator coroutines the caller must yield through. They pick cards
 * through the player's selection UI or the opponent AI, run discard effects through PlayCard
 * before each card reaches its discard pile, then resume listeners one at a time, switching
 * _playerTurnPhase and the end turn button while they wait.
 */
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
	/// <summary>
	/// Not exported: _Ready fills it from the unique node %FavBar.
	/// </summary>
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
	/// <summary>
	/// Set once in _Ready from %CandyBar and %CandyBar2; callers get a null until then.
	/// </summary>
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

	/// <summary>
	/// A counter rather than a flag, so it reads as resolving while any resolution is still open.
	/// </summary>
	int _isCardPlayBeingResolved = 0;
	/// <summary>
	/// Also true while a play coroutine is running, even with the counter at zero.
	/// </summary>
	public bool IsCardPlayBeingResolved => _isCardPlayBeingResolved > 0 || _playCardCoroutine != null;
	/// <summary>
	/// Unlike IsCardPlayBeingResolved, this counts cards still waiting in the play queue rather
	/// than the running coroutine.
	/// </summary>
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
	/// <summary>
	/// Raised and lowered in pairs by the discard flows. Because it is a count, the flag stays set
	/// until every overlapping discard has finished.
	/// </summary>
	int _playerIsDiscardingCards = 0;
	bool IsPlayerDiscardingCards => _playerIsDiscardingCards > 0;
	/// <summary>
	/// True from the configured start round onward. With a start round of 10, rounds 10, 11 and so
	/// on count as showdown and round 9 does not.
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

	/// <summary>
	/// Returns both a coroutine to run and a result, so a handler can animate its interception and
	/// also report the outcome.
	/// </summary>
	public event Func<CounterResource, int, Source, (IEnumerator counterCoroutine, InterceptAddCountersResult result)> InterceptAddCounters;

	/// <summary>
	/// Coroutine hooks: the discard code walks each invocation list and yields every handler in
	/// turn instead of invoking the event once.
	/// </summary>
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
		// [Tool] makes this script run inside the editor as well, so scene lookups and signal
		// wiring are skipped there.
		if (Engine.IsEditorHint()) return;

		_playerTurnTokenChangeTracker = new();

		MenuButton.Pressed += OnMenuButtonPressed;

		DevConsole.SetContext(this);

		// Fetched by unique name because, unlike the fields around it, it is not exported.
		FavBar = this.GetNode<FavBar>("%FavBar");

		MapCounterAreas();
		MapFieldEffects();

		// Only piles that are VisualCardPile get a back reference to this game; other CardPile
		// kinds are left as they are.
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
		// The button and the Space key in _Input both end the player's turn through
		// EndPlayerTurn(true).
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

		// Centres each fav focus point on its bar, at global position plus half the size. A bar at
		// (100, 40) with size (200, 60) puts the point at (200, 70).
		_playerFavFocusPoint.GlobalPosition = _playerFavPointBar.GlobalPosition + (_playerFavPointBar.Size / 2);
		_npcFavFocusPoint.GlobalPosition = _npcFavPointBar.GlobalPosition + (_npcFavPointBar.Size / 2);

		FeverBar.FeverChanged += OnFeverChanged;

		InitBattleAndTurnStartPopups();
		InitCardOrCandyPopup();

		// Guards the hand subscriptions so a second _Ready does not attach the add and remove
		// handlers twice.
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
		// Walks the hand by index with ElementAt, so each step re-enumerates Cards.
		for (int i = 0; i < PlayerHand.Cards.Count(); i++)
		{
			var card = PlayerHand.Cards.ElementAt(i);
			// A card glows only during the player's PlayCards phase while it is over the play
			// area.
			card?.SetHighlighted(_turn == Turn.Player && _playerTurnPhase == PlayerTurnPhase.PlayCards && card.IsOverPlayArea);

			// A dragged card always takes over. Otherwise the first hovered card wins, so with two
			// hovered cards the earlier one in the hand is used.
			if (card.IsBeingDragged || (card.IsHovered && hoveredCard == null))
			{
				hoveredCard = card;
			}
		}
		HandleCatEffectVisuals(hoveredCard);

		// Cost visualization
		if (hoveredCard == null)
		{
			// With nothing hovered, the cost preview is reset to zero every frame.
			PlayerCandyBar.VisualizeCardCost(0);
		}
		else if (_hoveredCard != hoveredCard && _playerTurnPhase != PlayerTurnPhase.Discard)
		{
			// The preview is redrawn only when the hovered card changes and never during the
			// Discard phase, so a discard selection does not show play costs.
			PlayerCandyBar.VisualizeCardCost(hoveredCard.CardCost.Cost);
		}

		_hoveredCard = hoveredCard;

		UpdateCounterContainerVisuals();
	}

	private void UpdateCounterContainerVisuals()
	{
		// Cheap to call every frame: it returns at once unless the bug container's visibility
		// disagrees with the ReduceTokenVisuals setting.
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
			// Only a left button press counts. The click is recorded as input unless the pause
			// menu is open, but it still advances dialogue either way.
			if (mouse.Pressed && mouse.ButtonIndex == MouseButton.Left)
			{
				if (!PauseMenu.IsPauseMenuOpen)
				{
					_hasInput = true;
				}

				DialogueRunner.Advance();
			}
		}

		// Space ends the turn only while the end turn button is enabled, so the key follows the
		// same rules as the button.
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
		// The cast throws if the CatPaw entry is not a FieldEffect_CatPaw.
		FieldEffect_CatPaw catEffect = (FieldEffect_CatPaw)_specialFieldEffects[SpecialFieldEffectType.CatPaw];

		// The paw is shown when at least one CatCounter exists in the global or player area.
		bool showCat = GetCounterCountOfType<CatCounter>(Counter.AreaFlags.Global | Counter.AreaFlags.Player) > 0;
		// Parsed as (state == Stalk) == dragging: true when the paw is stalking exactly while a
		// card is dragged, or not stalking while none is.
		bool stalkingActiveCardState = catEffect.AnimationState == FieldEffect_CatPaw.State.Stalk == (card != null && card.IsBeingDragged);
		bool cardTargetSwitched = catEffect.TargetCard != card;

		// Nothing changes when the target card is the same and the stalk state already matches the
		// drag state. This keeps the per-frame call from restarting animations.
		if (!cardTargetSwitched && stalkingActiveCardState)
		{
			return;
		}

		if (_playerTurnPhase != PlayerTurnPhase.PlayCards) return;

		bool hasCatchCounter = catEffect.AnimationState == FieldEffect_CatPaw.State.Catch;
		bool hasEnoughCounters = GetCounterCountOfType<CatCounter>(Counter.AreaFlags.Global | Counter.AreaFlags.Player) > 1;
		// During a catch with only one cat counter, the card's own effect icon is hidden.
		bool showEffectIconOnCard = hasCatchCounter && !hasEnoughCounters;

		foreach (var pCard in PlayerHand.Cards)
		{
			// Only the hovered or dragged card can show the icon; every other card in the hand is
			// switched off.
			pCard.SetCardEffectIconVisibility(showCat && card == pCard && (card.IsBeingDragged || card.IsHovered) && !showEffectIconOnCard);
		}

		// While a play resolves or a catch animation runs, the paw keeps its current visibility
		// and animation.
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
			// Only the player's play queue is cleared before discarding; the opponent path leaves
			// it alone.
			ClearPlayCardQueue();
		}

		Card cardBeingResolved = _cardFocusPoint.GetTopCard();
		// Wait till all stickers are transformed and effects done playing
		while (cardBeingResolved != null && cardBeingResolved.GetStickers().Any(x => x.Sticker.AnimationPlayer.IsPlaying() || cardBeingResolved.GetStickerEffects().Any(e => e.AnimationPlayer.IsPlaying())))
		{
			yield return null;
		}

		// If the player has no cards in hand or in the play queue, the mulligan ends without
		// drawing.
		if (isPlayer && !GetPlayerHandAndPlayQueueCards().Any())
		{
			yield break; // Cannot discard
		}

		yield return this.WaitForSeconds(0.1f);

		if (isPlayer)
		{
			// All focused cards first start their disappear animation together, then each is
			// hidden once its own animation stops.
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
			// The minimum is 0 and cancel is allowed, so the player may keep the whole hand.
			// Discarding 3 cards then draws 3, and keeping all draws 0.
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
			int discardCount = 0;
			// The opponent may discard anywhere from none up to its whole hand, and then draws the
			// same number.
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

		Card cardBeingResolved = _cardFocusPoint.GetTopCard();
		// Wait till all stickers are transformed and effects done playing
		while (cardBeingResolved.GetStickers().Any(x => x.Sticker.AnimationPlayer.IsPlaying() || cardBeingResolved.GetStickerEffects().Any(e => e.AnimationPlayer.IsPlaying())))
		{
			yield return null;
		}

		if (isPlayer && cardSelection == null && !GetPlayerHandAndPlayQueueCards().Any())
		{
			yield break; // Cannot discard
		}

		// A supplied but empty selection gives the player nothing to choose from, so nothing is
		// discarded.
		if (isPlayer && cardSelection != null && !cardSelection.Any())
		{
			yield break; // Cannot discard
		}
		yield return this.WaitForSeconds(0.1f);

		if (isPlayer)
		{
			// The selection helper ends by setting PlayCards. The phase saved here is restored
			// afterwards and overrides that during the player's turn.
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

			// With no explicit selection the player picks from the hand; otherwise they pick from
			// the given cards, optionally in inverse mode.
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

		// The AI receives the supplied cards or a copy of the current hand, plus the allowed
		// range.
		var aiResult = _opponentAI.EvaluateCardsToDiscard(this, cards ?? NPCHand.Cards.ToList(), discardMin, discardMax);
		if (aiResult != null)
		{
			foreach (Card card in aiResult)
			{
				cardsToDiscard.Add(card);
				// Cards the AI picks are taken out of the hand whenever they are in it, even when
				// a separate list was supplied.
				if (NPCHand.Cards.Contains(card))
				{
					NPCHand.RemoveCard(card);
				}
			}
		}
		else
		{
			// Fallback when the AI returns null: cards with discard effects come first, then
			// cheaper cards. The fallback only ever fills up to discardMin and never goes beyond
			// it.
			var discardable = cards != null ? cards.OrderByDescending(c => c.HasDiscardEffects()).ThenBy(c => c.CardCost.Cost).ToArray() : NPCHand.Cards.OrderByDescending(c => c.HasDiscardEffects()).ThenBy(c => c.CardCost.Cost).ToArray();
			for (int i = 0; i < discardable.Length && cardsToDiscard.Count < discardMin; i++)
			{
				Card card = discardable[i];
				// First pass: only cards with discard effects or with nothing to resolve. Add
				// returns false for a card already taken, and removal from the hand happens only
				// when working on the hand itself.
				if ((card.HasDiscardEffects() || !card.HasResolvableEffects()) && cardsToDiscard.Add(card) && cards == null)
				{
					NPCHand.RemoveCard(card);
				}
			}
			// Second pass fills any shortfall with any card. For example, with a minimum of 2 and
			// cards A (discard effect, cost 2), B (cost 0) and C (cost 1), both resolvable, the
			// order is A, B, C. The first pass takes A, and the second skips A and takes B.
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
			if (card.HasDiscardEffects())
			{
				// Discard effects resolve before the card reaches the discard pile.
				yield return PlayCard(card, false, Card.PlayCardMode.DiscardEffectsOnly);
			}

			NPCDiscard.AddCard(card);
			onDiscard?.Invoke(card);
			card.ResetHoldableStates();

			LogDiscardedCard(card, false);

			if (OpponentDiscardedCard != null)
			{
				// Invoking a multicast Func returns only the last handler's result, so each
				// handler is called separately and its coroutine is yielded in order.
				foreach (Func<Card, IEnumerator> ev in OpponentDiscardedCard.GetInvocationList().Cast<Func<Card, IEnumerator>>())
				{
					yield return ev?.Invoke(card);
				}
			}

		}
	}

	/// <summary>
	/// Shows the given cards in a temporary hand and lets the player choose. It then discards the
	/// chosen cards, or with inverseSelection the unchosen ones, running effects and listeners.
	/// </summary>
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
		bool waitForSelection;
		List<Card> cardsToDiscard;
		int selectionCount;

		// The picks are checked against discardMin..discardMax; in inverse mode those are the
		// cards kept, not the ones discarded.
		void UpdateDescriptions()
		{
			_discardSelection.DiscardDescription = TextIcon.ReplaceImageSize(stickerEffectResource.GetDiscardDescription(stickerQuantity, cardsToDiscard, PlayerHand.Cards.Count(), 82), 82);
			_discardSelection.EffectDescription = $"[center]{(cardsToDiscard.Count == 0 ? TextIcon.ReplaceImageSize(stickerEffectResource.GetDiscardEffectDescription(stickerQuantity, cardsToDiscard, 50), 50) : TextIcon.ReplaceImageSize(stickerEffectResource.GetDiscardEffectDescriptionAfterSelection(stickerQuantity, cardsToDiscard, 50), 50))}[/center]";

			_discardSelection.Button.Disabled = selectionCount < discardMin || selectionCount > discardMax;
		}

		void OnSelectionChanged(Card card)
		{
			if (cardsToDiscard.Contains(card))
				cardsToDiscard.Remove(card);
			else
				cardsToDiscard.Add(card);
			// In inverse mode the count is the cards kept. With 5 cards, picking 2 removes them
			// from cardsToDiscard, so 3 are discarded and the count is 2.
			selectionCount = inverseSelection ? cards.Count - cardsToDiscard.Count : cardsToDiscard.Count;
			UpdateDescriptions();
		}

		void OnDiscardPressed()
		{
			waitForSelection = false;
		}

		// No cancel is offered here, and the end turn button stays off until the selection is
		// done.
		_playerTurnPhase = PlayerTurnPhase.Discard;
		_discardSelection.CancelButton.GetParentControl().Visible = false;
		EndTurnButton.SetDisable(true);
		waitForSelection = true;
		// A fresh Hand instance is created for each call. It copies the player hand's scale and
		// horizontal hover offsets but uses its own vertical offsets.
		Hand hand = GD.Load<PackedScene>("res://Core/Hand/Hand.tscn").Instantiate<Hand>();
		_playerDiscardHandPoint.AddChild(hand);
		hand.Scale = PlayerHand.Scale;
		hand.HoverOffset = new Vector2(PlayerHand.HoverOffset.X, -150f);
		hand.NormalViewHoverOffset = new Vector2(PlayerHand.NormalViewHoverOffset.X, -15f);
		foreach (Card card in cards)
		{
			hand.AddCard(card);
			// Cards are dealt into the temporary hand 0.1 s apart.
			yield return new WaitForSeconds(0.1f, true);
		}

		_discardSelection.Button.Text = inverseSelection ? Utu.Tr("DISCARDSELECTION_DRAW") : Utu.Tr("DISCARDSELECTION_DISCARD");
		_discardSelection.Visible = true;
		// Inverse mode starts with every card marked for discard; picking a card removes it from
		// that list.
		cardsToDiscard = inverseSelection ? new List<Card>(cards) : new List<Card>();
		selectionCount = 0;
		UpdateDescriptions();
		hand.SetCardsSelectable(true);
		foreach (Card card in hand.Cards)
		{
			card.SelectionChanged += OnSelectionChanged;
			card.Play_Default_Animation();
			card.Visible = true;
		}
		_discardSelection.OnDiscardPressed += OnDiscardPressed;

		// Polls once per frame until Discard is pressed. UpdateDescriptions keeps the button
		// disabled while the count is outside discardMin..discardMax.
		while (waitForSelection)
		{
			yield return null;
		}

		// Handlers are detached before the cards move on, so later selections of these cards do
		// not change this list.
		_discardSelection.OnDiscardPressed -= OnDiscardPressed;
		_discardSelection.Visible = false;
		foreach (Card card in hand.Cards)
		{
			card.SelectionChanged -= OnSelectionChanged;
			card.SetSelected(false);
			card.SetSelectable(false);
		}
		yield return WaitForSeconds(0.1f);

		// onDiscard runs for every chosen card before any of them leaves the temporary hand.
		foreach (Card card in cardsToDiscard)
		{
			onDiscard?.Invoke(card);
		}
		for (int i = cardsToDiscard.Count - 1; i >= 0; i--)
		{
			Card card = cardsToDiscard[i];
			card.SetSelected(false);
			card.SetSelectable(false);
			hand.RemoveCard(card);
			if (card.HasDiscardEffects())
			{
				// Cards with discard effects go to the focus point so their effects are shown
				// there.
				_cardFocusPoint.AddCard(card, false);
				card.Play_Focus_Animation();
			}
		}
		// The temporary hand is detached, emptied and queued for freeing; only this call uses it.
		_playerDiscardHandPoint.RemoveChild(hand);
		hand.SetCardsSelectable(false);
		hand.Clear();
		hand.QueueFree();
		// The focused cards hidden earlier are shown again and their focus animations finish
		// before the discard goes ahead.
		foreach (Card card in _cardFocusPoint.AllCards())
		{
			card.Visible = true;
			card.Play_Focus_Animation();
		}
		foreach (Card card in _cardFocusPoint.AllCards())
		{
			while (card.AnimationPlayer.IsPlaying())
			{
				yield return null;
			}
		}

		yield return DiscardSelectedCards(cardsToDiscard);

		// Costs and labels are refreshed because the hand's contents have changed.
		UpdateAllCardCosts();
		UpdateAllCardLabels();
		if (_turn == Turn.Player)
		{
			_playerTurnPhase = PlayerTurnPhase.PlayCards;
			EndTurnButton.SetDisable(false);
		}
	}

	private IEnumerator PlayerHandDiscardCards(Action<Card> onDiscard, string title, int discardMin, int discardMax, Action onCancel, bool allowCancel)
	{
		// Turns the fixed title into the description updater: there is no effect text, sticker
		// quantity is 0 and there is no resolving card.
		yield return PlayerHandDiscardCards(onDiscard, (stickerQuantity, cardsToDiscard, discardMin, discardMax) =>
			{
				_discardSelection.DiscardDescription = TextIcon.ReplaceImageSize(title, 82);
				_discardSelection.EffectDescription = string.Empty;

				// The button is enabled only when the number of chosen cards is within
				// discardMin..discardMax, both ends included.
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
		// Clears the play queue before the hand based selection starts.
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
			ClearPlayCardQueue();
		}
		// Takes a snapshot up front; for the player it includes the play-queue cards as well as
		// the hand.
		Card[] cards = isPlayer ? GetPlayerHandAndPlayQueueCards().ToArray() : NPCHand.Cards.ToArray();
		CardPile hand = isPlayer ? PlayerHand : NPCHand;
		CardPile discardPile = isPlayer ? PlayerDiscard : NPCDiscard;
		foreach (Card card in cards)
		{
			// A card that an earlier card's discard effect already moved out of the hand is skipped.
			if (!(isPlayer ? GetPlayerHandAndPlayQueueCards() : NPCHand.Cards).Contains(card))
			{
				continue;
			}
			// A queued card is taken out by clearing the queue before it is removed from the hand.
			if (isPlayer && IsCardInPlayQueue(card))
			{
				ClearPlayCardQueue();
			}
			hand.RemoveCard(card);
			card.SetSelected(false);
			card.SetSelectable(false);
			if (card.HasDiscardEffects())
			{
				// Discard effects run before the card is added to the discard pile and before
				// listeners run.
				yield return PlayCard(card, isPlayer, Card.PlayCardMode.DiscardEffectsOnly);
			}

			discardPile.AddCard(card);
			card.ResetHoldableStates();
			var discardedCard = isPlayer ? PlayerDiscardedCard : OpponentDiscardedCard;
			if (discardedCard != null)
			{
				foreach (Func<Card, IEnumerator> handler in discardedCard.GetInvocationList().Cast<Func<Card, IEnumerator>>())
				{
					yield return handler?.Invoke(card);
				}
			}
			// Here onDiscard fires after the discard listeners. NpcDiscardCards calls it before
			// them.
			onDiscard?.Invoke(card);
		}
	}
}
