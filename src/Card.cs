using Godot;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A playable card: a card-base scene with stickers on it (children of StickersContainer) and one
/// effect label per kind of sticker (children of EffectsContainer). Playing the card resolves the
/// sticker kinds in label priority order.
/// </summary>
[Tool]
public partial class Card : Control, ISave
{
    private static readonly StringName _appearAnimationName = "Card_Appear_Animation";
    private static readonly StringName _disappearAnimationName = "Card_Disappear_Animation";
    private static readonly StringName _focusAnimationName = "Card_Focus_Animation";
    private static readonly StringName _defaultAnimationName = "Card_Default_Animation";
    private static readonly StringName _rejectedAnimationName = "Card_Rejected_Animation";
    private static readonly StringName _yumYumAnimationName = "Card_YumYum_Animation";
    private static readonly StringName _catchAnimationName = "Card_Catch_Animation";
    private static readonly StringName _bigCatchAnimationName = "Card_Catch_Big_Animation";

    /// <summary>
    /// Mouse travel in pixels after a press before the press turns into a drag.
    /// </summary>
    private const float _dragThreshold = 10f;

    public enum PlayCardMode
    {
        Normal,
        DiscardEffectsOnly,
        DrawEffectsOnly,
    }

    public enum InputAreaMode
    {
        WholeCard,
        ExceptBorder,
        None,
    }

    /// <summary>
    /// One kind of sticker on the card: the first sticker of that effect type, the priority of
    /// its effect label, how many stickers of the kind there are and how many of them are
    /// holographic (each holo sticker counts once more).
    /// </summary>
    public class StickerData
    {
        public Sticker Sticker { get; init; }
        public int Priority { get; init; }
        public int Count { get; init; }
        public int HoloBonusCount { get; init; }
    }

    /// <summary>
    /// What the side that plays the card has gained since the card started resolving.
    /// </summary>
    public class CardResults
    {
        public int StarsGained { get; init; }
        public int FeverGained { get; init; }
        public int CandyGained { get; init; }
        public int CardsGained { get; init; }
        public int BugsGained { get; init; }
        public int FishGained { get; init; }
    }

    /// <summary>
    /// The sticker scene every sticker is instanced from; StartScene.Preload loads it.
    /// </summary>
    public static PackedScene CachedStickerScene { get; set; }

    private static readonly HashSet<Card> _hoveredCards = new HashSet<Card>();
    public static bool CardsHovered => _hoveredCards.Count > 0;

    [Export] public AnimationPlayer AnimationPlayer { get; set; }
    [Export] public Card_Cost CardCost { get; set; }
    [Export] public Control StickersContainer { get; set; }
    [Export] public StickerEffectContainer EffectsContainer { get; set; }
    [Export] public PackedScene StickerEffectScene { get; set; }
    [Export] public CardCancelButton CancelButton { get; set; }
    [Export] public BaseButton ResetButton { get; set; }
    [Export] public Control StarAnimationRoot { get; set; }
    [Export] public Control TextAnimationRoot { get; set; }
    [Export] public CardShadow Shadow { get; set; }
    [Export] public Control Highlight { get; set; }
    [Export] public Control SelectedIndicator { get; set; }
    [Export] public Control CardEffectIcon { get; set; }
    /// <summary>
    /// Input areas: the whole card, and the card without its border. SetInputAreaMode switches
    /// between them.
    /// </summary>
    [Export] public Control InputArea { get; set; }
    [Export] public Control InputAreaExceptBorder { get; set; }
    /// <summary>
    /// A dragged card is over the play area while the mouse is in this top fraction of the
    /// viewport.
    /// </summary>
    [Export] public float PlayAreaHeight { get; set; } = 0.6f;
    [Export] public int ScrollTranslateY { get; set; } = 60;

    public event Action<Card> Pressed;
    public event Action<Card> RequestPlay;
    public event Action<Card> Selected;
    public event Action<Card> SelectionChanged;
    public event Action<Card> DragStopped;
    public event Action<Card> CancelButtonPressed;
    public event Action<Card> ResetButtonPressed;

    public string UniqueId { get; set; }
    /// <summary>
    /// While false, RefreshCardEffects does nothing, so many stickers can be added with one
    /// refresh at the end.
    /// </summary>
    public bool AllowRefreshing { get; set; } = true;
    public bool HoverEffectsEnabled { get; set; } = true;
    public bool EditMode { get; private set; }
    public bool IsHovered { get; private set; }
    public bool IsBeingDragged { get; private set; }
    public bool IsSelected { get; private set; }
    public bool IsSelectable { get; private set; }
    public bool IsInputEnabled { get; private set; } = true;
    public bool PressedThisFrame => _pressedFrame == Engine.GetProcessFrames();
    public bool IsOverPlayArea => IsBeingDragged && GetViewport() != null &&
                                  GetViewport().GetMousePosition().Y < GetViewportRect().Size.Y * PlayAreaHeight;

    private InputAreaMode _inputAreaMode = InputAreaMode.WholeCard;
    private ulong _pressedFrame = ulong.MaxValue;
    private bool _isPressed;
    private Vector2 _pressPosition;
    private Vector2 _dragOffset;
    private int _zIndexBeforeDrag;
    private bool _stopCardResolve;
    private Game _resultsGame;
    private bool _resultsIsPlayer;
    private CardResults _resultsStart;

    public override void _Ready()
    {
        if (Engine.IsEditorHint())
        {
            return;
        }

        ConnectInputArea(InputArea);
        ConnectInputArea(InputAreaExceptBorder);
        SetInputAreaMode(_inputAreaMode);

        if (CancelButton != null)
        {
            CancelButton.TextureButton.Pressed += () => CancelButtonPressed?.Invoke(this);
        }
        if (ResetButton != null)
        {
            ResetButton.Pressed += () => ResetButtonPressed?.Invoke(this);
        }
        // A sticker dragged off the card while editing leaves the container; the effects are
        // rebuilt once it is gone.
        if (StickersContainer != null)
        {
            StickersContainer.ChildExitingTree += OnStickersContainerChildExiting;
        }

        Highlight?.Hide();
        SelectedIndicator?.Hide();
        CardEffectIcon?.Hide();
    }

    public override void _ExitTree()
    {
        if (IsHovered)
        {
            OnMouseExited();
        }
    }

    private void ConnectInputArea(Control area)
    {
        if (area == null)
        {
            return;
        }
        area.MouseEntered += OnMouseEntered;
        area.MouseExited += OnMouseExited;
    }

    private void OnStickersContainerChildExiting(Node child)
    {
        if (EditMode && child is Sticker)
        {
            CallDeferred(MethodName.RefreshAfterStickerLeft);
        }
    }

    private void RefreshAfterStickerLeft()
    {
        RefreshCardEffects();
    }

    // ---------------------------------------------------------------- input

    public void OnMouseEntered()
    {
        if (!HoverEffectsEnabled || _inputAreaMode == InputAreaMode.None)
        {
            return;
        }
        IsHovered = true;
        _hoveredCards.Add(this);
    }

    public void OnMouseExited()
    {
        IsHovered = false;
        _hoveredCards.Remove(this);
    }

    public bool IsMouseOver()
    {
        var area = GetActiveInputArea();
        if (area == null || !IsInsideTree())
        {
            return false;
        }
        return new Rect2(Vector2.Zero, area.Size).HasPoint(area.GetLocalMousePosition());
    }

    private Control GetActiveInputArea()
    {
        return _inputAreaMode switch
        {
            InputAreaMode.WholeCard => InputArea ?? this,
            InputAreaMode.ExceptBorder => InputAreaExceptBorder ?? InputArea ?? this,
            _ => null,
        };
    }

    public void SetInputAreaMode(InputAreaMode mode)
    {
        _inputAreaMode = mode;
        SetMouseFilter(InputArea, mode == InputAreaMode.WholeCard);
        SetMouseFilter(InputAreaExceptBorder, mode == InputAreaMode.ExceptBorder);
        if (mode == InputAreaMode.None && IsHovered)
        {
            OnMouseExited();
        }
    }

    private static void SetMouseFilter(Control area, bool active)
    {
        if (area == null)
        {
            return;
        }
        var filter = active ? MouseFilterEnum.Pass : MouseFilterEnum.Ignore;
        if (area.MouseFilter != filter)
        {
            area.MouseFilter = filter;
        }
    }

    /// <summary>
    /// Narrows the input areas horizontally around their centre; 1 is the full width.
    /// </summary>
    public void SetMouseInputAreaScale(float scale)
    {
        foreach (var area in new[] { InputArea, InputAreaExceptBorder })
        {
            if (area == null)
            {
                continue;
            }
            area.PivotOffset = area.Size / 2f;
            area.Scale = new Vector2(scale, 1f);
        }
    }

    public void SetInputEnabled(bool enabled)
    {
        IsInputEnabled = enabled;
        if (!enabled)
        {
            _isPressed = false;
        }
    }

    public void SetSelectable(bool value)
    {
        IsSelectable = value;
    }

    public void SetSelected(bool value)
    {
        IsSelected = value;
        if (SelectedIndicator != null)
        {
            SelectedIndicator.Visible = value;
        }
    }

    public void SetEditMode(bool enabled)
    {
        EditMode = enabled;
        foreach (var sticker in GetAllStickers())
        {
            sticker.SetEditMode(enabled);
        }
    }

    public override void _Input(InputEvent @event)
    {
        if (Engine.IsEditorHint() || !IsVisibleInTree())
        {
            return;
        }

        if (@event is InputEventMouseButton { ButtonIndex: MouseButton.Left } mouseButton)
        {
            if (mouseButton.Pressed)
            {
                OnLeftPressed(mouseButton);
            }
            else
            {
                OnLeftReleased();
            }
        }
        else if (@event is InputEventMouseMotion && _isPressed)
        {
            var mousePosition = GetGlobalMousePosition();
            if (!IsBeingDragged && !IsSelectable && mousePosition.DistanceTo(_pressPosition) > _dragThreshold)
            {
                StartDrag();
            }
            if (IsBeingDragged)
            {
                GlobalPosition = mousePosition - _dragOffset;
            }
        }
    }

    private void OnLeftPressed(InputEventMouseButton mouseButton)
    {
        // Presses that land on a sticker or an effect label belong to them.
        if (!IsHovered || Sticker.AStickerIsBeingDragged || StickerEffect.AnEffectIsHovered ||
            GetAllStickers().Any(s => s.IsHovered))
        {
            return;
        }

        _pressedFrame = Engine.GetProcessFrames();
        if (!IsInputEnabled)
        {
            return;
        }

        _isPressed = true;
        _pressPosition = GetGlobalMousePosition();
        _dragOffset = _pressPosition - GlobalPosition;

        if (mouseButton.DoubleClick && !IsSelectable)
        {
            _isPressed = false;
            RequestPlay?.Invoke(this);
        }
    }

    private void OnLeftReleased()
    {
        if (!_isPressed)
        {
            return;
        }
        _isPressed = false;

        if (IsBeingDragged)
        {
            bool overPlayArea = IsOverPlayArea;
            StopDrag();
            if (overPlayArea)
            {
                RequestPlay?.Invoke(this);
            }
            return;
        }

        Pressed?.Invoke(this);
        // A click on a selectable card toggles its selection.
        if (IsSelectable)
        {
            SetSelected(!IsSelected);
            SelectionChanged?.Invoke(this);
            if (IsSelected)
            {
                Selected?.Invoke(this);
            }
        }
    }

    private void StartDrag()
    {
        IsBeingDragged = true;
        _zIndexBeforeDrag = ZIndex;
        ZIndex = 100;
        Shadow?.OnCardShadowDrag();
    }

    private void StopDrag()
    {
        IsBeingDragged = false;
        ZIndex = _zIndexBeforeDrag;
        Shadow?.OnCardShadowDrop();
        DragStopped?.Invoke(this);
    }

    // ---------------------------------------------------------------- visuals

    public void SetHighlighted(bool highlighted)
    {
        if (Highlight != null)
        {
            Highlight.Visible = highlighted;
        }
    }

    public void SetCardEffectIconVisibility(bool visible)
    {
        if (CardEffectIcon != null)
        {
            CardEffectIcon.Visible = visible;
        }
    }

    private void PlayAnimation(StringName animationName)
    {
        if (AnimationPlayer == null || !AnimationPlayer.HasAnimation(animationName))
        {
            return;
        }
        AnimationPlayer.SpeedScale = GameSettings.Instance.GameSpeed;
        AnimationPlayer.Stop();
        AnimationPlayer.Play(animationName);
    }

    private IEnumerator PlayAnimationAndWait(StringName animationName)
    {
        PlayAnimation(animationName);
        while (AnimationPlayer != null && AnimationPlayer.IsPlaying())
        {
            yield return null;
        }
    }

    public void Play_Appear_Animation() => PlayAnimation(_appearAnimationName);
    public void Play_Disappear_Animation() => PlayAnimation(_disappearAnimationName);
    public void Play_Focus_Animation() => PlayAnimation(_focusAnimationName);
    public void Play_Default_Animation() => PlayAnimation(_defaultAnimationName);
    public void Play_Card_Rejected_Animation() => PlayAnimation(_rejectedAnimationName);

    public IEnumerator PlayYumYum()
    {
        yield return PlayAnimationAndWait(_yumYumAnimationName);
    }

    /// <summary>
    /// The fishing-rod catch; more than three fish play the big catch.
    /// </summary>
    public IEnumerator PlayCatch(bool bigCatch, int count)
    {
        if (count <= 0)
        {
            yield break;
        }
        yield return PlayAnimationAndWait(bigCatch ? _bigCatchAnimationName : _catchAnimationName);
    }

    /// <summary>
    /// The goal of a sports sticker: the card plays that sticker's goal animation.
    /// </summary>
    public IEnumerator PlayGoal(string stickerId)
    {
        yield return PlayAnimationAndWait($"Card_Goal_{stickerId}_Animation");
    }

    /// <summary>
    /// Plays the lucky activation of a sticker and waits for it.
    /// </summary>
    public IEnumerator ProcLucky(Sticker sticker)
    {
        if (sticker == null)
        {
            yield break;
        }
        sticker.Play_Activated_Animation(true);
        GetStickerEffect(sticker)?.Play_StickerEffect_Activated_Animation();
        while (sticker.AnimationPlayer.IsPlaying())
        {
            yield return null;
        }
    }

    public void UpdateAllLabels()
    {
        foreach (var stickerEffect in GetStickerEffects())
        {
            stickerEffect.UpdateDescription();
        }
    }

    /// <summary>
    /// Candy cost: every sticker's candy cost, less the reduction of candy stickers (never below
    /// zero), plus one per candy tax token in the game.
    /// </summary>
    public void UpdateCardCost(Game game = null, bool isPlayer = true)
    {
        int cost = 0;
        int reduction = 0;
        foreach (var sticker in GetAllStickers())
        {
            cost += sticker.Resource.CandyCost;
            if (sticker.Resource is StickerEffect_Candy candy)
            {
                reduction += candy.ReducedCandyCost * sticker.GetQuantity;
            }
        }
        cost = Mathf.Max(0, cost - reduction);
        if (game != null)
        {
            cost += game.GetCounterCountOfType<CandyTaxCounter>(Counter.AreaFlags.Global);
        }
        CardCost?.Initialize(cost);
    }

    /// <summary>
    /// Coin price of the card: the sum of its stickers' costs.
    /// </summary>
    public int GetCraftingCost()
    {
        return GetAllStickers().Sum(s => s.Resource.Cost);
    }

    // ---------------------------------------------------------------- stickers

    public IEnumerable<Sticker> GetAllStickers()
    {
        if (StickersContainer == null)
        {
            return Enumerable.Empty<Sticker>();
        }
        return StickersContainer.GetChildren().OfType<Sticker>().ToList();
    }

    public int GetStickerCount() => GetAllStickers().Count();

    public IEnumerable<StickerEffect> GetStickerEffects()
    {
        if (EffectsContainer == null)
        {
            return Enumerable.Empty<StickerEffect>();
        }
        return EffectsContainer.GetChildren().OfType<StickerEffect>().ToList();
    }

    public StickerEffect GetStickerEffect(Sticker sticker)
    {
        var type = sticker.Resource.GetType().ToString();
        return GetStickerEffects().FirstOrDefault(e => e.StickerResourceType == type);
    }

    /// <summary>
    /// The kinds of sticker on the card in the order they resolve (label priority).
    /// </summary>
    public IEnumerable<StickerData> GetStickers(Func<Sticker, bool> filter = null)
    {
        var effects = GetStickerEffects().ToList();
        return GetAllStickers()
            .Where(s => filter == null || filter(s))
            .GroupBy(s => s.Resource.GetType().ToString())
            .Select(group =>
            {
                var effect = effects.FirstOrDefault(e => e.StickerResourceType == group.Key);
                return new StickerData
                {
                    Sticker = group.First(),
                    Priority = effect?.Priority ?? int.MaxValue,
                    Count = group.Count(),
                    HoloBonusCount = group.Count(s => s.IsHolographic),
                };
            })
            .OrderBy(d => d.Priority)
            .ToList();
    }

    /// <summary>
    /// Id and effect of every sticker, to give the stickers back to the sticker book.
    /// </summary>
    public IEnumerable<(string sticker, Sticker.Effect data)> GetStickersData()
    {
        return GetAllStickers().Select(s => (s.StickerId, s.StickerEffect)).ToList();
    }

    /// <summary>
    /// How many stickers carry each tag.
    /// </summary>
    public Dictionary<string, int> GetTags()
    {
        var tags = new Dictionary<string, int>();
        foreach (var sticker in GetAllStickers())
        {
            foreach (var tag in sticker.Resource.Tags)
            {
                tags.TryAdd(tag, 0);
                tags[tag]++;
            }
        }
        return tags;
    }

    public bool HasStickerEffect<T>() => GetAllStickers().Any(s => s.Resource is T);

    public Sticker GetStickerByStickerEffectType<T>() => GetAllStickers().FirstOrDefault(s => s.Resource is T);

    public bool TryGetStickerByStickerEffectType<T>(out Sticker sticker)
    {
        sticker = GetStickerByStickerEffectType<T>();
        return sticker != null;
    }

    public bool HasResolvableEffects() => HasStickerEffect<IResolvable>();
    public bool HasDiscardEffects() => HasStickerEffect<IOnDiscardResolvable>();
    public bool HasDrawEffects() => HasStickerEffect<IOnDrawResolvable>();

    public bool TryFindSticker(string stickerId, Sticker.Effect stickerEffect, out Sticker sticker)
    {
        sticker = GetAllStickers().FirstOrDefault(s => s.StickerId == stickerId && s.StickerEffect == stickerEffect);
        return sticker != null;
    }

    /// <summary>
    /// Places the sticker at a random spot of the sticker area with a slight tilt.
    /// </summary>
    public Sticker AddSticker(string stickerId, Sticker.Effect stickerEffect, bool shouldMove)
    {
        var size = StickersContainer?.Size ?? Size;
        var position = new Vector2((float)GD.RandRange(0, size.X), (float)GD.RandRange(0, size.Y));
        var rotation = Mathf.DegToRad(GD.RandRange(-15, 15));
        var sticker = AddSticker(stickerId, stickerEffect, shouldMove, position, rotation);
        // Centres the sticker on the random spot and keeps it inside the area.
        sticker.Position -= sticker.DesiredSize / 2f;
        if (sticker.IsInsideTree())
        {
            sticker.MoveInStickerAreaBounds();
        }
        return sticker;
    }

    /// <summary>
    /// shouldMove: the sticker belongs to the player, who may drag it off again.
    /// </summary>
    public Sticker AddSticker(string stickerId, Sticker.Effect stickerEffect, bool shouldMove, Vector2 position, float rotation)
    {
        var sticker = CachedStickerScene.Instantiate<Sticker>();
        sticker.Initialize(stickerId, stickerEffect);
        sticker.IsOwnedByPlayer = shouldMove;
        StickersContainer.AddChild(sticker);
        sticker.Position = position;
        sticker.Rotation = rotation;
        sticker.SetEditMode(EditMode);
        RefreshCardEffects();
        return sticker;
    }

    public void OnStickerAdded(Sticker sticker)
    {
        sticker.SetEditMode(EditMode);
        RefreshCardEffects();
    }

    public void RemoveSticker(Sticker sticker)
    {
        sticker.GetParent()?.RemoveChild(sticker);
        sticker.QueueFree();
        RefreshCardEffects();
    }

    public void RemoveAllStickers()
    {
        foreach (var sticker in GetAllStickers())
        {
            sticker.GetParent().RemoveChild(sticker);
            sticker.QueueFree();
        }
        RefreshCardEffects();
    }

    /// <summary>
    /// Puts a new sticker where the old one was (same place, tilt and drawing order) and refreshes
    /// the card's effects, whatever AllowRefreshing is.
    /// </summary>
    public void ReplaceSticker(Game game, Sticker sticker, string stickerId, Sticker.Effect stickerEffect, bool isOwnedByPlayer)
    {
        var allowRefreshing = AllowRefreshing;
        AllowRefreshing = false;
        var index = sticker.GetIndex();
        var newSticker = AddSticker(stickerId, stickerEffect, isOwnedByPlayer, sticker.Position, sticker.Rotation);
        newSticker.PivotOffset = sticker.PivotOffset;
        StickersContainer.MoveChild(newSticker, index);
        RemoveSticker(sticker);
        AllowRefreshing = true;
        RefreshCardEffects(game);
        AllowRefreshing = allowRefreshing;
    }

    /// <summary>
    /// Draws the biggest stickers first, so smaller ones stay visible on top of them.
    /// </summary>
    public void ReorderStickersForVisibility()
    {
        var ordered = GetAllStickers()
            .OrderByDescending(s => s.DesiredSize.X * s.DesiredSize.Y)
            .ToList();
        for (int i = 0; i < ordered.Count; i++)
        {
            StickersContainer.MoveChild(ordered[i], i);
        }
    }

    /// <summary>
    /// Resets the turn counters of held stickers (eggs, ship…) once the card leaves the hand.
    /// </summary>
    public void ResetHoldableStates()
    {
        foreach (var sticker in GetAllStickers())
        {
            if (sticker.Resource is IHoldable holdable)
            {
                holdable.IncrementCount = 0;
            }
        }
        UpdateAllLabels();
    }

    /// <summary>
    /// A new effect label, put in the effects container at the given place and priority.
    /// </summary>
    public StickerEffect CreateStickerLabel(Vector2 position, Vector2 size, int priority)
    {
        EffectsContainer.Initialize();
        var label = StickerEffectScene.Instantiate<StickerEffect>();
        EffectsContainer.AddChild(label);
        label.Position = position;
        label.Size = size;
        label.Priority = priority;
        EffectsContainer.Register(label);
        return label;
    }

    /// <summary>
    /// Rebuilds the effect labels from the stickers: one label per kind of sticker, reusing the
    /// label already there for that kind (and its priority). New kinds go last. Unless the
    /// container's priorities are locked, priorities are then renumbered from 0.
    /// </summary>
    public void RefreshCardEffects(Game game = null)
    {
        if (!AllowRefreshing || EffectsContainer == null)
        {
            return;
        }

        EffectsContainer.Initialize();
        var labels = GetStickerEffects().ToList();
        foreach (var label in labels)
        {
            EffectsContainer.Register(label);
        }

        var groups = GetAllStickers().GroupBy(s => s.Resource.GetType().ToString()).ToList();
        var usedLabels = new List<StickerEffect>();
        foreach (var group in groups)
        {
            var label = labels.FirstOrDefault(l => l.StickerResourceType == group.Key && !usedLabels.Contains(l));
            if (label == null)
            {
                var nextPriority = usedLabels.Concat(labels).Select(l => l.Priority).DefaultIfEmpty(-1).Max() + 1;
                label = CreateStickerLabel(Vector2.Zero, new Vector2(EffectsContainer.Size.X, 0), nextPriority);
            }
            usedLabels.Add(label);

            var sticker = group.First();
            label.Initialize(sticker.Resource, group.Count(), group.Count(s => s.IsHolographic),
                group.Count(s => s.StickerEffect == Sticker.Effect.Gold), label.EffectRotation, this);
            label.Visible = !sticker.Resource.HideEffectLabelInCard;
            label.IsDisabled = false;
        }

        foreach (var label in labels.Except(usedLabels))
        {
            EffectsContainer.Unregister(label);
            EffectsContainer.RemoveChild(label);
            label.QueueFree();
        }

        foreach (var sticker in groups.Select(g => g.First()))
        {
            var disabled = sticker.Resource.GetDisableEffects(this);
            if (disabled == null)
            {
                continue;
            }
            foreach (var label in disabled)
            {
                label.IsDisabled = true;
            }
        }

        if (!EffectsContainer.LockPriority)
        {
            var ordered = usedLabels.OrderBy(l => l.Priority).ToList();
            for (int i = 0; i < ordered.Count; i++)
            {
                ordered[i].Priority = i;
            }
        }

        EffectsContainer.Update();
        UpdateCardCost(game);
    }

    // ---------------------------------------------------------------- playing

    private static int GetQuantity(StickerData data)
    {
        return data.Count + (data.Sticker.Resource.IgnoreStickerEffects ? 0 : data.HoloBonusCount);
    }

    /// <summary>
    /// Stops the remaining stickers of the card being resolved.
    /// </summary>
    public void StopCardResolve()
    {
        _stopCardResolve = true;
    }

    private CardResults TakeResults(Game game, bool isPlayer)
    {
        return new CardResults
        {
            StarsGained = game.GetFav(isPlayer),
            FeverGained = game.FeverBar.Fever,
            CandyGained = game.GetCandyCount(isPlayer),
            CardsGained = (isPlayer ? game.PlayerHand : game.NPCHand).Cards.Count(),
            BugsGained = game.GetCounterCountOfType<BugCounter>(Counter.AreaFlags.All),
            FishGained = game.GetCounterCountOfType<FishCounter>(Counter.AreaFlags.All),
        };
    }

    /// <summary>
    /// What the playing side has gained since this card started resolving; all zero when the card
    /// was not played in this game.
    /// </summary>
    public CardResults GetCardResults(Game game, bool isPlayer)
    {
        if (_resultsStart == null || _resultsGame != game || _resultsIsPlayer != isPlayer)
        {
            return new CardResults();
        }
        var now = TakeResults(game, isPlayer);
        return new CardResults
        {
            StarsGained = now.StarsGained - _resultsStart.StarsGained,
            FeverGained = now.FeverGained - _resultsStart.FeverGained,
            CandyGained = now.CandyGained - _resultsStart.CandyGained,
            CardsGained = now.CardsGained - _resultsStart.CardsGained,
            BugsGained = now.BugsGained - _resultsStart.BugsGained,
            FishGained = now.FishGained - _resultsStart.FishGained,
        };
    }

    private IEnumerator GetEffect(StickerEffectResource resource, PlayCardMode mode, Game game, bool isPlayer, int quantity)
    {
        return mode switch
        {
            PlayCardMode.Normal => (resource as IResolvable)?.Resolve(game, isPlayer, quantity, this),
            PlayCardMode.DiscardEffectsOnly => (resource as IOnDiscardResolvable)?.OnDiscard_Resolve(game, isPlayer, quantity, this),
            PlayCardMode.DrawEffectsOnly => (resource as IOnDrawResolvable)?.OnDraw_Resolve(game, isPlayer, quantity, this),
            _ => null,
        };
    }

    private void PlayActivation(StickerData data)
    {
        foreach (var sticker in GetAllStickers().Where(s => s.Resource.GetType() == data.Sticker.Resource.GetType()))
        {
            sticker.Play_Activated_Animation(false);
        }
        GetStickerEffect(data.Sticker)?.Play_StickerEffect_Activated_Animation();
    }

    /// <summary>
    /// Resolves the card's stickers in priority order with the effects of the mode: on play
    /// (IResolvable), on discard or on draw. On a normal play each resolved sticker gives the
    /// card's lucky stickers (IOnStickerResolveResolvable) the chance to repeat it, and after
    /// all stickers the boosters (ICardResultResolvable) act on what the card gained.
    /// StopCardResolve ends the play early.
    /// </summary>
    public IEnumerator Play(Game game, bool isPlayer, PlayCardMode mode)
    {
        _stopCardResolve = false;
        if (mode == PlayCardMode.Normal)
        {
            _resultsGame = game;
            _resultsIsPlayer = isPlayer;
            _resultsStart = TakeResults(game, isPlayer);
            RunInfoStats.Data.CardPlayStickerActivationTracking.Clear();
        }

        var stickers = GetStickers().ToList();
        for (int i = 0; i < stickers.Count && !_stopCardResolve; i++)
        {
            var data = stickers[i];
            // A sticker replaced while the card resolves (a hatched egg) no longer acts.
            if (!IsInstanceValid(data.Sticker) || data.Sticker.GetParent() != StickersContainer ||
                GetStickerEffect(data.Sticker) is { IsDisabled: true })
            {
                continue;
            }
            var resource = data.Sticker.Resource;
            var quantity = GetQuantity(data);
            var effect = GetEffect(resource, mode, game, isPlayer, quantity);
            if (effect == null)
            {
                continue;
            }

            PlayActivation(data);
            RunInfoStats.Data.RegisterStickerActivation(resource, quantity, isPlayer);
            yield return effect;

            if (mode != PlayCardMode.Normal)
            {
                continue;
            }

            for (int j = 0; j < stickers.Count && !_stopCardResolve; j++)
            {
                if (j == i || stickers[j].Sticker.Resource is not IOnStickerResolveResolvable lucky)
                {
                    continue;
                }
                yield return lucky.OnStickerResolve_Resolve(game, isPlayer, quantity, this, data.Sticker, i,
                    Repeat(resource, quantity), GetQuantity(stickers[j]));
            }
        }

        if (mode != PlayCardMode.Normal)
        {
            yield break;
        }

        foreach (var data in stickers)
        {
            if (_stopCardResolve)
            {
                break;
            }
            if (data.Sticker.Resource is not ICardResultResolvable booster)
            {
                continue;
            }
            var quantity = GetQuantity(data);
            PlayActivation(data);
            RunInfoStats.Data.RegisterStickerActivation(data.Sticker.Resource, quantity, isPlayer);
            yield return booster.CardResult_Resolve(game, isPlayer, quantity, this);
        }

        if (isPlayer)
        {
            if (RunInfoStats.Data.CardPlayStickerActivationTracking.Values.Any(v => v >= 4))
            {
                Achievement.ActivateStickerFourOrMoreTimesWhenYouPlayACard.Progress();
            }
            var starsGained = GetCardResults(game, isPlayer).StarsGained;
            if (starsGained >= 50)
            {
                Achievement.Gain50OrMoreStarsFromACard.Progress();
            }
            if (starsGained >= 100)
            {
                Achievement.Gain100OrMoreStarsFromACard.Progress();
            }
        }
        _stopCardResolve = false;

        // A lucky sticker that repeats an effect counts as one more activation of it.
        IEnumerator Repeat(StickerEffectResource repeated, int repeatedQuantity)
        {
            RunInfoStats.Data.RegisterStickerActivation(repeated, repeatedQuantity, isPlayer);
            yield return GetEffect(repeated, mode, game, isPlayer, repeatedQuantity);
        }
    }

    // ---------------------------------------------------------------- saving

    public Godot.Collections.Dictionary<string, Variant> Save()
    {
        return new Godot.Collections.Dictionary<string, Variant>
        {
            { "Filename", SceneFilePath },
            { "Parent", GetParent().GetPath() },
            { "PosX", Position.X },
            { "PosY", Position.Y },
            { "Index", GetIndex() },
            { Node.PropertyName.Name.ToString(), Name },
            { nameof(UniqueId), UniqueId },
        };
    }
}
