/*
 * Holds the match state of the partial Game control as fields. Exported fields cover both sides'
 * card piles, hand, items and draw points, the card-draw animation settings, label and menu
 * button, and four text lists, all set in the Godot editor. The unexported fields are not
 * serialized by the scene and must be assigned in code before use; they track turn flow, discards,
 * candy, favour, popups and effects. The [Tool] attribute makes the class's code also run inside
 * the editor.
 */
using Godot;
using System;

[Tool]
public partial class Game : Control, IEvent, IView
{
    [Export] public FeverBar FeverBar;

    /// <summary>
    /// Unlike the exported FeverBar above, this is not filled from the inspector, so it stays null
    /// until code assigns it.
    /// </summary>
    public FavBar FavBar;

    [Export] public CardPile PlayerDraw;

    [Export] public Hand PlayerHand;

    [Export] public CardPile PlayerDiscard;

    [Export] public CardPile NPCDraw;

    /// <summary>
    /// The NPC hand is a plain CardPile, while the player hand has its own Hand type.
    /// </summary>
    [Export] public CardPile NPCHand;

    [Export] public CardPile NPCDiscard;

    [Export] public Items PlayerItems;

    [Export] public Items OpponentItems;

    /// <summary>
    /// The draw animation settings come in groups: separate X and Y position curves, a start and
    /// end scale with one curve per axis, and a start and end rotation sharing one curve.
    /// </summary>
    [Export] public Curve CardDrawPositionXCurve;

    [Export] public Curve CardDrawPositionYCurve;

    [Export] public Vector2 CardDrawStartScale;

    [Export] public Vector2 CardDrawEndScale;

    [Export] public Curve CardDrawScaleCurveX;

    [Export] public Curve CardDrawScaleCurveY;

    [Export] public float CardDrawStartRotation;

    [Export] public float CardDrawEndRotation;

    [Export] public Curve CardDrawRotationCurve;

    [Export] public Control PlayerDrawCardPoint;

    [Export] public Control OpponentDrawCardPoint;

    [Export] public Label RoundNumber;

    [Export] public BaseButton MenuButton;

    public CurveAnimator BugsToStarsCurveAnimator;

    public CurveAnimator BugsToCandyCurveAnimator;

    public CurveAnimator CandyShareInCurveAnimator;

    public CurveAnimator CandyShareOutCurveAnimator;

    private TextureRect _blur;

    public MessageCard MessageCard;

    /// <summary>
    /// These are public and exported despite the underscore prefix, so other classes and the
    /// inspector both reach them under these names.
    /// </summary>
    [Export] public Godot.Collections.Array<string> _star3Texts;
    [Export] public Godot.Collections.Array<string> _candy3Texts;
    [Export] public Godot.Collections.Array<string> _draw3Texts;
    [Export] public Godot.Collections.Array<string> _fever20Texts;

    private DiscardSelection _discardSelection;
    // Used to track when the Player is selecting Cards to discard, so that none other than Selected Cards are Playable
    private CounterSelection _counterSelection;
    // Used to track when the Player is in the middle of a Play Card effect: Used to check if Play is valid when a Card is being played
    // while also using secondary player characteristics like faving/stealing candy/stealing card/doubling a card play. If this is not == 0
    // we know to not enable *another* play.
    private int _isCardPlayBeingResolved;
    /// <summary>
    /// A per-turn flag; the per-turn count of cards the player played is kept separately further
    /// down.
    /// </summary>
    private bool _cardPlayedThisTurn;
    /// <summary>
    /// Public so code outside this class can set the opponent's per-turn card limit.
    /// </summary>
    public int OpponentMaxAmountCardPerTurn;
    private FavPointBar _playerFavPointBar;
    private FavPointBar _npcFavPointBar;
    private bool _initialized;
    public EndTurnButton EndTurnButton;
    private Turn _turn;

    private PlayerTurnPhase _playerTurnPhase;
    private bool _allowReturnFromEndTurnDiscard;

    private CardOrCandyPopup _turnStartPopup;

    private MatchWinScreen _matchWinScreen;
    private MatchLoseScreen _matchLoseScreen;

    private Character _playerCharacter;
    private Character _opponentCharacter;
    private BugContainer _bugContainer;

    private Card _cardBeingResolved;


    private CardFocusPoint _cardFocusPoint;

    private ObjectFocusPoint _itemFocusPoint;
    private ObjectFocusPoint _playerFavFocusPoint;
    private ObjectFocusPoint _npcFavFocusPoint;
    
    private ObjectFocusPoint _playerFavBattleFocusPoint;
    private ObjectFocusPoint _npcFavBattleFocusPoint;

    private Control _starExplosionArea;

    private FeverAnimation _vfxFever;

    private VFX_Number_FavPoint _activeFavPointCounter;

    private PackedScene _favPointScene;

    private PackedScene _candyScene;

    private PackedScene _vfxDragonFire;

    private PackedScene _vfxBlackHole;

    private Card _hoveredCard;

    private int _opponentCandyEachTurn;

    private int _playerCandyEachTurn;

    // the origin should be opponentportrait
    private Control _opponentCharacterPlayCardOrigin;

    private Control _playerDiscardHandPoint;

    /// <summary>
    /// Exported while private, so the scene can set the turn order in the editor while other
    /// classes cannot read or change it.
    /// </summary>
    [Export]
    private bool _opponentGoesFirst;

    private Control _background;
    private Control _opponentPortrait;
    private Control _playerPortrait;

    private int _chain;

    private FishTank _fishTank;
    private SuddenShowdown_Start _suddenShowdownStart;
    private SuddenShowdown_Countdown _suddenShowdownCountdown;
    private BattleStart _battleStartPopup;

    private TurnChangePopup _playerTurnChangePopup;
    private TurnChangePopup _opponentTurnChangePopup;

    // 0 == no, any other integer means yes
    private int _playerIsDiscardingCards;

    private int _roundNumber;

    private bool _hasInput;

    private int _playerTurnStartFeverMult;

    private bool _wasOnePointAwayFromLosing;

    private bool _playerHasLostFavThisGame;

    private int _playerCardsPlayedThisTurn;

    private int _playerGainedCandyDuringThisTurn;

    /// <summary>
    /// Public, unlike the neighbouring private counters, so other classes can update it; this one
    /// counts per turn.
    /// </summary>
    public int PlayerStoleCandyDuringThisTurn;

    /// <summary>
    /// Also public, but it counts across a whole match rather than a turn.
    /// </summary>
    public int PlayerStoleCardsDuringThisMatch;

    private int _opponentStarsRemovedDuringPlayerTurn;

    /// <summary>
    /// Public flag that other classes can set.
    /// </summary>
    public bool StickerEndedTurnForOpponent;

    /// <summary>
    /// Godot's source generator derives a signal named BackButton from this delegate by dropping
    /// the EventHandler suffix, which is why the class must be partial.
    /// </summary>
    [Signal]
    public delegate void BackButtonEventHandler();
}
