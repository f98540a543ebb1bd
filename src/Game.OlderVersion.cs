/*
 * Runs part of a card match on a Godot Control. It keeps editor-wired scene references and
 * per-turn flags, grows and removes flower field effects on the counter bar, charges candy and
 * plays a card, and runs two selection flows that wait for input. The selection methods are
 * iterators that yield null every frame until a click or button flag changes. They subscribe their
 * handlers on entry and unsubscribe them once the wait loop ends. Flower animation players are
 * kept in a shared set from the moment they start growing until their removal animation finishes.
 */
using Godot;
using Godot.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class Game : Control, IEvent, IView
{
	[Export] private Control Stage { get; set; }
	[Export] private CounterBar _counterBar { get; set; }


	/*----EXPORTS----*/
	[Export(PropertyHint.NodeType, "CardContainer")] public Node PlayerDraw;
	[Export(PropertyHint.NodeType, "Hand")] public Hand PlayerHand;
	[Export(PropertyHint.NodeType, "Discard")] public Node PlayerDiscard;
	[Export(PropertyHint.NodeType, "CardContainer")] public Node NPCDraw;
	[Export(PropertyHint.NodeType, "Hand")] public Hand NPCHand;
	[Export(PropertyHint.NodeType, "Discard")] public Node NPCDiscard;
	[Export(PropertyHint.NodeType, "ItemContainer")] public Node PlayerItems;
	[Export(PropertyHint.NodeType, "ItemContainer")] public Node OpponentItems;

	[ExportGroup("Card Draw Effect")]
	[Export] public Curve CardDrawPositionXCurve;
	[Export] public Curve CardDrawPositionYCurve;
	[Export] public int CardDrawStartScale;
	[Export] public int CardDrawEndScale;
	[Export] public Curve CardDrawScaleCurveX;
	[Export] public Curve CardDrawScaleCurveY;
	[Export] public int CardDrawStartRotation;
	[Export] public int CardDrawEndRotation;
	[Export] public Curve CardDrawRotationCurve;

	[ExportCategory("Game Objects")]
	[Export] public Node2D PlayerDrawCardPoint;
	[Export] public Node2D OpponentDrawCardPoint;
	[Export] public Label RoundNumber;
	[Export] public Button MenuButton;
	/// <summary>
	/// Godot names the signal after this delegate without the EventHandler suffix, so listeners
	/// connect to BackButton.
	/// </summary>
	[Signal] public delegate void BackButtonEventHandler();

	[ExportCategory("Favor Animated Curves")]
	[Export] public CurveAnimator BugsToStarsCurveAnimator;
	[Export] public CurveAnimator BugsToCandyCurveAnimator;
	[Export] public CurveAnimator CandyShareInCurveAnimator;
	[Export] public CurveAnimator CandyShareOutCurveAnimator;

	[ExportCategory("Discard UI")]
	[Export] private CanvasItem _blur;
	[Export] MessageCard MessageCard;

	[ExportCategory("Selection")]
	[Export] private GameDiscardSelection _discardSelection;
	[Export] private GameCounterSelection _counterSelection;

	[ExportCategory("CardPlay")]
	private bool _isCardPlayBeingResolved;
	private bool _cardPlayedThisTurn;
	/// <summary>
	/// Defaults to 1 unless the scene overrides it.
	/// </summary>
	[Export] int OpponentMaxAmountCardPerTurn = 1;

	[ExportCategory("Favor Bars")]
	[Export] private FavorPointCounter _playerFavPointBar;
	[Export] private FavorPointCounter _npcFavPointBar;

	/*----VARIABLES----*/
	private bool _initialized;

	[Export] private Button EndTurnButton;
	[Export] public TurnResource _turn;
	private IECounter.TurnPhase _playerTurnPhase;

	private bool _allowReturnFromEndTurnDiscard;

	[ExportCategory("Pop-ups")]
	[Export] private Panel _turnStartPopup;
	[Export] private Panel _matchWinScreen;
	[Export] private Panel _matchLoseScreen;
	[Export] public Character _playerCharacter;
	[Export] public Character _opponentCharacter;

	[Export] private Node2D _bugContainer;

	[Export] private Node2D _cardBeingResolved;
	[Export] private Node2D _cardFocusPoint;
	[Export] private Node2D _itemFocusPoint;
	[Export] private Node2D _playerFavFocusPoint;
	[Export] private Node2D _npcFavFocusPoint;
	[Export] private Node2D _playerFavBattleFocusPoint;
	[Export] private Node2D _npcFavBattleFocusPoint;

	[Export] private Area2D _starExplosionArea;
	[Export] private Node2D _vfxFever;
	private Array<FavorPointObject> _activeFavPointCounter = new Array<FavorPointObject>();
	[Export] private PackedScene _favPointScene;
	[Export] private PackedScene _candyScene;
	[Export] private PackedScene _vfxDragonFire;
	[Export] private PackedScene _vfxBlackHole;
	private Card _hoveredCard;

	private int _opponentCandyEachTurn;
	private int _playerCandyEachTurn;
	public bool _opponentGoesFirst;

	// vfx
	private Node _opponentCharacterPlayCardOrigin;

	Node2D _playerDiscardHandPoint;

	private NinePatchRect _background;
	private TextureRect _opponentPortrait;
	private TextureRect _playerPortrait;
	private Node2D _chain;
	private Node2D _fishTank;

	bool _suddenShowdownStart;
	bool _suddenShowdownCountdown;
	Popup _battleStartPopup;
	Popup _playerTurnChangePopup;
	Popup _opponentTurnChangePopup;
	/// <summary>
	/// Read-only view of the private flag, so outside code can query the discard state but cannot
	/// change it.
	/// </summary>
	public bool IsPlayerDiscardingCards => _playerIsDiscardingCards;
	private bool _playerIsDiscardingCards;

	private int _roundNumber;
	private bool _hasInput;
	private float _playerTurnStartFeverMult;
	private bool _wasOnePointAwayFromLosing;
	private bool _playerHasLostFavThisGame;
	private int _playerCardsPlayedThisTurn;
	private bool _playerGainedCandyDuringThisTurn;
	public bool PlayerStoleCandyDuringThisTurn;
	public bool PlayerStoleCardsDuringThisMatch;
	private bool _opponentStarsRemovedDuringPlayerTurn;
	public bool StickerEndedTurnForOpponent;

	private Action _onCancel;

	/// <summary>
	/// Holds the players of flowers currently on the field. CreateFieldEffect adds one when the
	/// flower starts growing and RemoveFlower drops it after the exit animation; as a set, adding
	/// the same player twice has no effect.
	/// </summary>
	private HashSet<AnimationPlayer> _flowerAnimationPlayers = new HashSet<AnimationPlayer>();

	/// <summary>
	/// Scans the whole view stack and returns true if any view is a PlayMode, or false when the
	/// stack is empty.
	/// </summary>
	public bool AreCardsBeingResolved
	{
		get
		{
			foreach (var view in viewStack)
			{
				if (view is PlayMode) return true;
			}
			return false;
		}
	}

	#region
	/// <summary>
	/// this is used for putting flowers on the field
	/// </summary>
	public Node2D CreateFieldEffect(string counterId, bool isEffectCounter)
	{
		// The wrapper node is what the caller gets back. RemoveFlower later looks under it for a
		// child named after counterId, so the flower has to carry that name.
		var child = _fieldEffectScene.Instantiate<Node2D>();
		_counterBar.AddChild(child);

		var flower = FlowerManager.Instance.CreateFlower(counterId);
		child.AddChild(flower);
		// The grow animation runs as a separate coroutine, so this method returns the wrapper at
		// once without waiting for it.
		RunCoroutine(PlayGrowAnimation(flower));
		return child;

		IEnumerator PlayGrowAnimation(Node flowerNode)
		{
			AnimationPlayer animationPlayer = flowerNode.GetNode<AnimationPlayer>("AnimationPlayer");
			_flowerAnimationPlayers.Add(animationPlayer);
			animationPlayer.SpeedScale = GameSettings.Instance.GameSpeed;
			// The clip name is built from the id, so counterId "X" plays
			// "FieldEffect_X_Grow_Animation". A blend of -1 uses the player's default blend time.
			animationPlayer.Play($"FieldEffect_{counterId}_Grow_Animation", -1);
			while (animationPlayer.IsPlaying())
			{
				yield return null;
			}

			// The idle loop ignores game speed. It runs at 3x during a sudden showdown and at 1x
			// otherwise.
			animationPlayer.SpeedScale = (float)(IsSuddenShowdown ? 3 : 1);
			animationPlayer.Play($"FieldEffect_{counterId}_Idle_Animation", -1);
		}
	}

	public IEnumerator RemoveFlower(Node child, Counter.FlowerRemoveType removeType, string counterId)
	{
		string action;

		// Maps the removal type to its clip suffix. An unlisted value throws before any node is
		// touched.
		switch (removeType)
		{
			case Counter.FlowerRemoveType.Bloom:
				action = "Bloom";
				break;
			case Counter.FlowerRemoveType.Removed:
				action = "Remove";
				break;
			case Counter.FlowerRemoveType.Prickly:
				action = "Prickly";
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}

		Node2D flower = child.GetNode<Node2D>(counterId);
		AnimationPlayer animationPlayer = flower.GetNode<AnimationPlayer>("AnimationPlayer");
		animationPlayer.SpeedScale = GameSettings.Instance.GameSpeed;
		animationPlayer.Play($"FieldEffect_{counterId}_{action}_Animation", -1);
		// Anyone yielding on this iterator resumes only after the exit clip has finished.
		while (animationPlayer.IsPlaying())
		{
			yield return null;
		}

		// The player leaves the tracking set before its flower is freed, so the set never holds a
		// player that is queued for deletion.
		_flowerAnimationPlayers.Remove(animationPlayer);
		// RemoveChild detaches the flower at once, and QueueFree deletes it at the end of the
		// frame.
		child.RemoveChild(flower);
		flower.QueueFree();
	}
	#endregion

	public IEnumerator PlayerPlayCardFree(Card card)
	{
		// The achievement checks exclude each other. A cost of 12 only counts toward the first,
		// and the second needs a cost of 0 or less together with at least 10 stickers.
		if (card.CardCost.Cost >= 10)
		{
			Achievement.PlayACardThatCosts10OrMoreCandy.Progress();
		}
		else if (card.CardCost.Cost <= 0 && card.GetStickerCount() >= 10)
		{
			Achievement.PlayACardThatCosts0AndHas10Stickers.Progress();
		}

		// Passes the cost as a negative amount, so a card costing 3 gives -3. This step completes
		// before PlayCard starts.
		yield return AddCandy(-card.CardCost.Cost, true, true);
		yield return PlayCard(card, true, Card.PlayCardMode.Normal);
		// Fires only after both the candy change and the card play have finished.
		PlayerPlayedCardSuccesfully?.Invoke();
	}

	public IEnumerator CounterSelection(List<Counter> counters, int max, int min = 0, Func<CounterResource, IEnumerator> onSelected = null, Func<CounterResource, bool> canRemoveCheck = null)
	{
		// Set by the cancel button, by reaching max selections, or by the counters' combined
		// quantity reaching zero or below.
		bool completed = false;
		void OnCancelButtonPressed() => completed = true;
		_counterSelection.CancelButton.Pressed += OnCancelButtonPressed;

		Coroutine selectionCoroutine = null;
		int selectedCounters = 0;

		void CounterClicked(Counter counter)
		{
			// Clicks are ignored while the previous selection's coroutine is still running, so
			// removals happen one at a time.
			if (selectionCoroutine is { HasCompleted: false })
				return;

			if (canRemoveCheck != null && !canRemoveCheck(counter.CounterResource))
				return;

			// The count rises before the coroutine reads it, so with max 3 the title shows 2 after
			// the first click.
			selectedCounters++;
			selectionCoroutine = new Coroutine(Coroutine());
			CoroutineRunner.Run(selectionCoroutine);

			// With min 2, the cancel button is hidden after the first click and shown after the
			// second. Before any click its visibility is left unchanged.
			_counterSelection.CancelButton.Visible = selectedCounters >= min;

			// Setting completed ends the outer wait without waiting for the coroutine started on
			// this click.
			if (selectedCounters == max || counters.Sum((Counter x) => x.Quantity) <= 0)
				completed = true;

			IEnumerator Coroutine()
			{
				_counterSelection.Title = Utu.Tr("GAME_REMOVEUPTOXTOKENS_TITLE", max - selectedCounters);

				// Each click removes exactly one unit before onSelected receives the resource. A
				// null callback just yields null.
				yield return counter.AddQuantity(-1);

				yield return onSelected?.Invoke(counter.CounterResource);
			}
		}

		foreach (var counter in counters)
			counter.Clicked += CounterClicked;

		while (!completed)
			yield return null;

		// Detaching the handlers stops later clicks on these counters from reaching this finished
		// selection.
		_counterSelection.CancelButton.Pressed -= OnCancelButtonPressed;
		_counterSelection.Visible = false;
		foreach (var counter in counters)
			counter.Clicked -= CounterClicked;
	}

	/// <summary>
	/// Wraps the ILocalize source in a Source and delegates to the overload below.
	/// </summary>
	public IEnumerator DelayCounterRemoval(Queue<KeyValuePair<Counter, int>> counterQueue, ILocalize source, ILocalize stickerEffectResource, bool waitForSelection, bool triggerEffects)
		=> DelayCounterRemoval(counterQueue, new Source(source), stickerEffectResource, waitForSelection, triggerEffects);

	public IEnumerator DelayCounterRemoval(Queue<KeyValuePair<Counter, int>> counterQueue, Source source, ILocalize stickerEffectResource, bool waitForSelection, bool triggerEffects)
	{
		// Drains the queue first in, first out. Each entry pairs a counter with the amount to
		// remove from it.
		while (counterQueue.TryDequeue(out var pair))
		{
			// Without waiting for selection, each entry is removed immediately, all within the
			// same resume.
			if (waitForSelection == false)
			{
				RemoveCounter(pair.Key.CounterResource, pair.Value, source, triggerEffects: triggerEffects);
				continue;
			}

			// In a sudden showdown the colour name gets a "_GLOW" suffix.
			var showdownGlow = IsSuddenShowdown ? "_GLOW" : "";
			var effectDescription = TextIcon.ReplaceImageSize(stickerEffectResource.GetDiscardEffectDescriptionAfterSelection(pair.Value, null), 50);

			bool cancelled = false;
			void OnCancel() => cancelled = true;

			_discardSelection.DiscardDescription = TextIcon.ReplaceImageSize(stickerEffectResource.GetDiscardDescription(pair.Value, null, 0, 50), 50);
			// Produces BBCode such as "[center][b][color=C]Name 2:[/color][/b] text[/center]" for
			// an entry whose amount is 2.
			_discardSelection.EffectDescription = $"[center][b][color={pair.Key.CounterResource.Color}{showdownGlow}]{pair.Key.CounterResource.Name} {pair.Value}:[/color][/b] {effectDescription}[/center]";
			_discardSelection.Button.Disabled = false;
			_discardSelection.CancelButton.Pressed += OnCancel;
			// Also hooked into _onCancel, so invoking that delegate elsewhere cancels the pending
			// entry.
			_onCancel += OnCancel;
			bool confirmed = false;
			void OnConfirm() => confirmed = true;
			_discardSelection.Button.Pressed += OnConfirm;
			while (!confirmed && !cancelled)
				yield return null;
			_discardSelection.Button.Pressed -= OnConfirm;
			// A cancelled entry is skipped and the loop moves on to the next one. Cancelling does
			// not stop the remaining entries.
			if (!cancelled)
				RemoveCounter(pair.Key.CounterResource, pair.Value, source, triggerEffects: triggerEffects);

			_discardSelection.CancelButton.Pressed -= OnCancel;
			_onCancel -= OnCancel;
		}
		yield break;
	}
}
