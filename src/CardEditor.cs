/*
 * Runs the crafting screen, where the player moves cards between a hand and a table area
 * (CardArea), edits them with stickers from a sticker book, and picks table cards through a deck
 * view built from copies. _Ready wires buttons and tutorials once. InitializeEvent then binds the
 * run's sticker book, cards and items, and starts a coroutine that grants a random new card base.
 * Cards reach the table through RequestPlay, the deck view's select button or the reward, and
 * return through cancel or clear. Completing writes every card back into RunInfo.PlayerCards
 * before raising EventCompleted. The hand and the deck view each keep their own sort type and
 * order, and _deckViewToOriginalDictionary links each deck-view copy to the real card it shows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Godot;
using Godot.Bridge;
using static GameDb;

public partial class CardEditor : Control, IEvent, IView
{
    /// <summary>
    /// Raised only at the end of CompleteEvent, after the day transition has reported that it
    /// finished.
    /// </summary>
    public event Action EventCompleted;
    
    [Export] public StickerBook StickerBook;
    [Export] public Control CardArea;
    [Export] public Hand Hand;
    [Export] public Control ItemsContainer;
    [Export] public BaseButton BackButtonReference;
    [Export] public BaseButton ClearTableButton;
    [Export] public Control CraftArea;
    [Export] public Control FixArea;
    [Export] public Control FixAreaWider;
    [Export] public BaseButton MenuButton;
    /// <summary>
    /// Several areas can overlap, so entering and leaving them is counted in _stickerBookHoverState
    /// rather than tracked as a single flag.
    /// </summary>
    [Export] private Control[] _stickerBookHoverAreas;
    [Export] private Control[] _handHoverAreas;
    /// <summary>
    /// Vertical offset that _Process eases the sticker book toward while it is selected; otherwise
    /// it eases back to zero.
    /// </summary>
    [Export] private float _stickerBookClickOffset;
    [Export] private Control _stickerBookAnimationRoot;
    
    [Export] private Control _deckView;
    [Export] public BaseButton DeckViewButton;
    [Export] public BaseButton SelectCardsButton;
    [Export] public Control DeckContainer;
    [Export] private Control _sortMenu;
    [Export] public BaseButton SortButton;
    [Export] public BaseButton SortByStickerAmountButton;
    [Export] public BaseButton SortByColorButton;
    [Export] public BaseButton SortByCandyButton;
    /// <summary>
    /// Both OnDeckViewPressed and OnSelectCardsPressed index this with every copy in DeckContainer,
    /// so each copy must be registered here when it is created in AddCardsToDeckView.
    /// </summary>
    private Dictionary<Card, Card> _deckViewToOriginalDictionary = new();
    
    private NodeData _stickerBookNodeData;

    private Texture2D _ascendingIcon;
    private Texture2D _descendingIcon;
    private Control _newCardArea;
    private bool _initialized;
    /// <summary>
    /// Stays false until the first InitializeDeckView; while it is false, AddCardsToDeckView resets
    /// the deck view to Candy, Descending before sorting.
    /// </summary>
    public bool IsDeckViewInitialized;
    private bool _closing;
    /// <summary>
    /// Incremented by each hover area on enter and decremented on exit; any value above zero means
    /// the pointer is over at least one area.
    /// </summary>
    private int _stickerBookHoverState;
    [Export] private bool _stickerBookIsSelected = true;
    
    /// <summary>
    /// Descending is the first SortOrder member and Color the first SortType member, so both views
    /// start as Color, Descending until a sort button or the deck view changes them.
    /// </summary>
    private SortOrder _handSortOrder;
    private SortOrder _deckViewOrder;
    
    private SortType _handSortType;
    private SortType _deckViewSortType;

    private FavPointRandomPointSampler _cardPointSampler;

    /// <summary>
    /// Only Card children count, so any other node inside DeckContainer is skipped by sorting,
    /// selection and hover layering.
    /// </summary>
    private IEnumerable<Card> DeckViewCards =>
        DeckContainer.GetChildren().Where(c => c is Card).Cast<Card>();

    public override void _Ready()
    {
        // The _initialized flag makes a second call return early, so button handlers and hover
        // signals are never subscribed twice.
        if (Engine.IsEditorHint()) return;
        if (_initialized) return;
        // Until the Craft-1 checkpoint is completed, the tutorial flag is forced on for this
        // screen; CompleteEvent turns it off again.
        if (!TutorialRunner.HasCompletedCheckpoint("Craft-1"))
        {
            TutorialRunner.Running = true;
        }
        
        _initialized = true;
        
        // The node data is taken from the scene's own sticker book before InitializeEvent may
        // replace it, and is then applied to the run's book through SetNodeData.
        _stickerBookNodeData = StickerBook.CreateNodeData();
        StickerBook.Initialize();
        BackButtonReference.Pressed += OnEventCompleted;
        ClearTableButton.Pressed += OnClearTable;
        MenuButton.Pressed += OnMenuButtonPressed;
        
        DeckViewButton.Pressed += OnDeckViewPressed;
        SelectCardsButton.Pressed += OnSelectCardsPressed;
        SortButton.Pressed += OnSortButtonPressed;
        SortByColorButton.Pressed += OnSortByColorPressed;
        SortByCandyButton.Pressed += OnSortByCandyPressed;
        SortByStickerAmountButton.Pressed += OnSortByStickerAmountPressed;
        
        _sortMenu.Visible = false;
        
        // Must be resolved before InitCardPointSampler, which reads this area's size.
        _newCardArea = GetNode<Control>("%NewCardPoint");
        
        // Starts with the narrow fix area active and the wider one hidden, the same layout
        // OnStickerBookClicked sets while the book is selected.
        FixArea.SetProcess(true);
        FixArea.Visible = true;
        
        FixAreaWider.SetProcess(false);
        FixAreaWider.Visible = false;

        InitCardPointSampler();
        
        // Connect the sticker book hover areas
        foreach (var area in _stickerBookHoverAreas)
        {
            area.Connect("mouse_entered", new Callable(this, nameof(OnMouseEnterStickerBook)));
            area.Connect("mouse_exited", new Callable(this, nameof(OnMouseExitStickerBook)));
        }
        // The tutorial steps are queued on CoroutineRunner in this order; the boss step is added
        // last and only when the next day is a boss day.
        CoroutineRunner.Enqueue(TutorialRunner.TryRun("Craft-1", this));
        CoroutineRunner.Enqueue(TutorialRunner.TryRun("Craft-3", this));
        CoroutineRunner.Enqueue(TutorialRunner.TryRun("Craft-4", this));
        CoroutineRunner.Enqueue(TutorialRunner.TryRun("Craft-5", this));
        CoroutineRunner.Enqueue(TutorialRunner.TryRun("Craft-6", this));
        CoroutineRunner.Enqueue(TutorialRunner.TryRun("Craft-7", this));
        CoroutineRunner.Enqueue(TutorialRunner.TryRun("Craft-8", this));
        if (RunInfo.CoreLoopState.IsBossDay(RunInfo.Day + 1))
        {
            TutorialRunner.Running = true;
            CoroutineRunner.Enqueue(TutorialRunner.TryRun("Craft-Boss", this));
        }
    }
    
    /// <summary>
    /// The ??= keeps an existing sampler and only re-initializes it with the current size of the
    /// new-card area, so this public method can be called again after that area changes size.
    /// </summary>
    public void InitCardPointSampler()
    {
        _cardPointSampler ??= new FavPointRandomPointSampler();
        _cardPointSampler.Init(_newCardArea.Size, new Vector2I(8, 3), 0.3);
    }
    

    public override void _Process(double delta)
    {
        // The sticker book tilts by -2.5 degrees only while it is unselected and hovered; a
        // selected book is offset instead and never tilts.
        var stickerBookTargetOffset = _stickerBookIsSelected ? new Vector2(0, _stickerBookClickOffset) : Vector2.Zero;
        var rotationToTarget = (!_stickerBookIsSelected) && (StickerBook.IsHovered || _stickerBookHoverState > 0) ? Mathf.DegToRad(-2.5f) : 0;
        // Smoothing factor 1 - e^(-20·delta) makes the easing independent of frame rate: at 60 fps
        // delta is about 0.0167, giving roughly 0.28, so about 28% of the remaining distance is
        // covered each frame.
        _stickerBookAnimationRoot.Position = _stickerBookAnimationRoot.Position.Lerp(stickerBookTargetOffset, 1 - Mathf.Exp(-20 * (float)delta));
        _stickerBookAnimationRoot.Rotation = Mathf.LerpAngle(_stickerBookAnimationRoot.Rotation, rotationToTarget, 1 - Mathf.Exp(-20 * (float)delta));

        // Raising the hovered copy to ZIndex 1 draws it above its neighbours in the deck grid.
        if (_deckView.IsVisibleInTree())
        {
            foreach (var c in DeckViewCards)
            {
                if (c.IsHovered)
                {
                    c.ZIndex = 1;
                }
                else
                {
                    c.ZIndex = 0;
                }
            }
        }
    }

    private void OnMenuButtonPressed()
    {
        StartScene.Instance.TogglePauseMenu();
    }

    /// <summary>
    /// Control methods
    /// </summary>
    private void OnSortButtonPressed()
    {
        _sortMenu.Visible = !_sortMenu.Visible;
    }

    /// <summary>
    /// The copies are rebuilt on every press, before the toggle, so they reflect the current hand
    /// and table. Cards not in the hand, that is cards on the table, show as selected.
    /// </summary>
    private void OnDeckViewPressed()
    {
        InitializeDeckView();
        
        ToggleDeckView();
        
        if (_deckView.Visible)
        {
            foreach (var deckCard in DeckViewCards)
            {
                deckCard.MouseFilter = Control.MouseFilterEnum.Ignore;
                deckCard.SetSelected(!Hand.Cards.Contains(_deckViewToOriginalDictionary[deckCard]));
            }
        }
        else
        {
            foreach (var deckCard in DeckViewCards)
            {
                deckCard.MouseFilter = Control.MouseFilterEnum.Stop;
                deckCard.SetSelected(!Hand.Cards.Contains(_deckViewToOriginalDictionary[deckCard]));
            }
        }
    }

    /// <summary>
    /// Commits the deck-view selection. A selected copy whose original is still in the hand sends
    /// that card to the table, and an unselected copy whose original is off the hand returns it to
    /// the hand. Every other combination is left unchanged, and the deck view closes afterwards.
    /// </summary>
    private void OnSelectCardsPressed()
    {
        foreach (var deckCard in DeckViewCards)
        {
            var card = _deckViewToOriginalDictionary[deckCard];
            if (deckCard.IsSelected && Hand.Cards.Contains(card))
            {
                 Hand.RemoveCard(card);
                 // After Hand.RemoveCard the card may have no parent, and Reparent needs an
                 // existing parent, so AddChild is used in that case.
                 if (card.GetParent() == null)
                 {
                     CardArea.AddChild(card);
                 }
                 else
                 {
                     card.Reparent(CardArea);
                 }
                 // The card is placed at the new-card point plus a position produced by the shared
                 // sampler, the same placement OnRequestPlay uses.
                 card.GlobalPosition = _newCardArea.GlobalPosition + _cardPointSampler.GenerateNextPoint();
                 card.Rotation = 0;
                 card.SetInputEnabled(true);
                 card.SetEditMode(true);
            }
            else if (!deckCard.IsSelected && !Hand.Cards.Contains(card))
            {
                card.SetEditMode(false);
                Hand.AddCard(card);
                Hand.SetCardsInput(true);
            }
        }
        
        ToggleDeckView();
    }

    /// <summary>
    /// Opening the view disables hand input and the hand's hover areas; closing restores both. The
    /// sort icons are refreshed because they show the state of whichever view is now visible.
    /// </summary>
    public void ToggleDeckView()
    {
        _deckView.Visible = !_deckView.Visible;
        
        var openedDeckView = _deckView.Visible;
        
        (DeckViewButton as Button).Text = openedDeckView ? Utu.Tr("SETTINGSMENU_BUTTON_BACK") : Utu.Tr("TOPBAR_DECK_TOOLTIP");
        
        Hand.EnabledInput = !openedDeckView;
        
        foreach (var handHoverArea in _handHoverAreas)
        {
            handHoverArea.SetProcess(!openedDeckView); // Don't let the hover effects show when the deck view is open
        }
        
        UpdateSortIcons();
    }
    
    /// <summary>
    /// Passing the deck view's visibility routes the sort to the deck copies when the view is open
    /// and to the hand otherwise.
    /// </summary>
    private void OnSortByColorPressed()
    {
        OnSortButton(SortType.Color, _deckView.Visible, Sort_Color);
    }
    
    private void OnSortByCandyPressed()
    {
        OnSortButton(SortType.Candy, _deckView.Visible, Sort_Candy);
    }
    
    private void OnSortByStickerAmountPressed()
    {
        OnSortButton(SortType.StickerAmount, _deckView.Visible, Sort_StickerAmount);
    }
    
    /// <summary>
    /// Control methods end.
    /// </summary>
    
    /// Sticker book methods
    private void OnMouseEnterStickerBook()
    {
        _stickerBookHoverState++;
    }
    
    private void OnMouseExitStickerBook()
    {
        _stickerBookHoverState--;
    }
    
    
    /// Sticker book methods end.
    
    /// Sorting methods
    private int Sort_Color(Card c)
    {
        // The card's scene path is resolved to its card base id, and that id to the colour's sort
        // value.
        return GameDb.CardBaseRepository.CardColorSortValue(GameDb.CardBaseRepository.GetCardBaseId(c.SceneFilePath));
    }
    
    private int Sort_StickerAmount(Card c)
    {
        return c.GetStickerCount();
    }
    
    private int Sort_Candy(Card c)
    {
        return c.CardCost.Cost;
    }

    /// <summary>
    /// Exactly one of FixArea and FixAreaWider is visible and processing after each toggle: the
    /// narrow one while the book is selected.
    /// </summary>
    private void OnStickerBookClicked()
    {
        _stickerBookIsSelected = !_stickerBookIsSelected;
        GD.Print("Sticker book is selected" + _stickerBookIsSelected);
        FixArea.SetProcess(_stickerBookIsSelected);
        FixArea.Visible = _stickerBookIsSelected;
        
        FixAreaWider.SetProcess(!_stickerBookIsSelected);
        FixAreaWider.Visible = !_stickerBookIsSelected;
    }
    
    private void ChangeSortIcon(Button button, SortOrder sortOrder)
    {
        button.Icon = sortOrder == SortOrder.Descending ? _descendingIcon : _ascendingIcon;
    }
    
    /// <summary>
    /// Pressing the active type flips the order, while a new type starts at Descending. For
    /// example, with the hand at Color, Descending, pressing Candy gives Candy, Descending, and
    /// pressing Candy again gives Candy, Ascending. The deck view and the hand keep separate state.
    /// </summary>
    public void OnSortButton(SortType sortType, bool isDeckView, Func<Card, int> selector)
    {
        //change sort order and set correct icon
        if (isDeckView)
        {
            if (_deckViewSortType == sortType)
            {
                if (_deckViewOrder == SortOrder.Ascending)
                {
                    _deckViewOrder = SortOrder.Descending;
                }
                else
                {
                    _deckViewOrder = SortOrder.Ascending;
                }
            }
            else
            {
                _deckViewSortType = sortType;
                _deckViewOrder = SortOrder.Descending;
            }

            SortDeckView(_deckViewOrder, selector);
        }
        else
        {
            // change the sort order and the icon
            if (_handSortType == sortType)
            {
                if (_handSortOrder == SortOrder.Ascending)
                {
                    _handSortOrder = SortOrder.Descending;
                }
                else
                {
                    _handSortOrder = SortOrder.Ascending;
                }
            }
            else
            {
                _handSortType = sortType;
                _handSortOrder = SortOrder.Descending;
            }

            SortHand(_handSortOrder, selector);   
        }
        
        UpdateSortIcons();
    }

    public void SortDeckView(SortOrder order, Func<Card, int> selector)
    {
        // LINQ OrderBy is stable, so cards with equal keys keep their current relative child
        // order.
        var sortedDeckView = order == SortOrder.Ascending
            ? DeckViewCards.OrderBy(selector)
            : DeckViewCards.OrderByDescending(selector);

        var index = 0;
        // OrderBy buffers its source before yielding the first item, so moving children during
        // this loop does not change the sequence. Sorted cards take child indices 0, 1, 2 and so
        // on, and any non-card children end up after them.
        foreach (var card in sortedDeckView)
        {
            DeckContainer.MoveChild(card, index);
            index++;
        }
    }
    
    public void SortDeckView(SortOrder order, SortType sortType)
    {
        // Maps the stored SortType to its key function; an undefined enum value throws.
        Func<Card, int> selector = sortType switch
        {
            SortType.Color => Sort_Color,
            SortType.Candy => Sort_Candy,
            SortType.StickerAmount => Sort_StickerAmount,
            _ => throw new ArgumentOutOfRangeException(nameof(sortType), sortType, null)
        };
        
        SortDeckView(order, selector);
    }

    public void SortHand(SortOrder order, Func<Card, int> selector)
    {
        Hand.SortCards(order == SortOrder.Ascending, selector);
    }

    public void UpdateSortIcons()
    {
        // The clicked type's button shows the current order, while the other two buttons show the
        // descending arrow, which is the order they would start with if pressed.
        var order = _deckView.Visible ? _deckViewOrder : _handSortOrder;
        var sortType = _deckView.Visible ? _deckViewSortType : _handSortType;
        
        ChangeSortIcon((Button)SortByStickerAmountButton, sortType == SortType.StickerAmount ? order : SortOrder.Descending);
        ChangeSortIcon((Button)SortByColorButton, sortType == SortType.Color ? order : SortOrder.Descending);
        ChangeSortIcon((Button)SortByCandyButton, sortType == SortType.Candy ? order : SortOrder.Descending);
        
    }

    /// <summary>
    /// Descending is declared first, so default(SortOrder) is Descending.
    /// </summary>
    public enum SortOrder
    {
        Descending,
        Ascending,
    }

    public enum SortType
    {
        Color,
        Candy,
        StickerAmount,
    }
    
    /// Sorting methods end.
    
    public override void _Input(InputEvent @event)
    {
        // Runs on every input event, so the hand's hover effects turn off as soon as any table
        // card is being dragged.
        Hand.SetAllowCardHoverEffects(!AnyAreaCardIsBeingDragged());

        // Any left press while the book or one of its hover areas is under the pointer toggles the
        // book's selection.
        if (@event is InputEventMouseButton { Pressed: true, ButtonIndex: MouseButton.Left })
        {
            if (StickerBook.IsHovered || _stickerBookHoverState > 0)
            {
                OnStickerBookClicked();
            }
        }
    }
    
    public bool AnyAreaCardIsBeingDragged()
    {
        foreach (var card in GetCardsInCardArea())
        {
            if (card.IsBeingDragged)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Connected in InitializeEvent to CraftArea's child_entered_tree signal. A card entering the
    /// craft area shows its cancel and reset buttons and gets their handlers.
    /// </summary>
    private void OnCraftAreaChildEntered(Node child)
    {
        if (child is Card card)
        {
            // Add the reset button and cancel button to the card, and connect the corresponding events
            card.AllowRefreshing = true;
            
            card.CancelButton.Visible = true;
            card.CancelButtonPressed += OnCardCancelButton;
            
            card.ResetButton.Visible = true;
            card.ResetButtonPressed += OnCardResetButton;

            card.HoverEffectsEnabled = false;
        }
    }

    /// <summary>
    /// Undoes OnCraftAreaChildEntered when the card leaves, so a card that later re-enters is not
    /// subscribed twice.
    /// </summary>
    private void OnCraftAreaChildExited(Node child)
    {
        if (child is Card card)
        {
            // Remove the reset button and cancel button, and disconnect the corresponding events
            card.ResetButton.Visible = false;
            card.ResetButtonPressed -= OnCardResetButton;
            
            card.CancelButton.Visible = false;
            card.CancelButtonPressed -= OnCardCancelButton;

            card.HoverEffectsEnabled = true;
            card.AllowRefreshing = false;
        }
    }

    
    /// <summary>
    /// Returns a card from the craft area to the hand, leaving edit mode first; if the hand node
    /// has already been freed, it only logs.
    /// </summary>
    private void OnCardCancelButton(Card card)
    {
        if (!GodotObject.IsInstanceValid(Hand))
        {
            GD.Print("Invalid instance! Card.OnCardCancelButton");
            return;
        }
        card.SetEditMode(false);
        Hand.AddCard(card);
    }
    
    /// <summary>
    /// Each sticker goes back into the sticker book before removal. AllowRefreshing is off while
    /// the stickers are removed and back on before the single explicit RefreshCardEffects call.
    /// </summary>
    private void OnCardResetButton(Card card)
    {
        if (StickerBook == null)
        {
            GD.PrintErr("StickerBook is null");
            return;
        }

        foreach (var sticker in card.GetAllStickers())
        {
            StickerBook.AddSticker(sticker.StickerId, sticker.StickerEffect);
        }

        card.AllowRefreshing = false;
        card.RemoveAllStickers();
        card.AllowRefreshing = true;
        
        card.RefreshCardEffects();
        card.ReorderStickersForVisibility();
    }
    
    /// <summary>
    /// The card base is chosen at random and has no stickers.
    /// </summary>
    private Card CreateCardBase()
    {
        return CardFactory.Create(GameDb.CardBaseRepository.GetRandomCardBaseId(), Array.Empty<(string, Sticker.Effect)>());
    }

    /// <summary>
    /// Relies on _Ready having already captured _stickerBookNodeData. The arrow icons are loaded
    /// before UpdateSortIcons uses them. The scene's sticker book is freed only when the run
    /// supplies a different one.
    /// </summary>
    public void InitializeEvent(string poolId, string[] parameters)
    {
        _descendingIcon = GD.Load<Texture2D>("res://Art/Textures/Icons/Icon_Arrow_Down.png");
        _ascendingIcon = GD.Load<Texture2D>("res://Art/Textures/Icons/Icon_Arrow_Up.png");
        var newStickerBook = RunInfo.StickerBook;
        CraftArea.Connect("child_entered_tree", new Callable(this, nameof(OnCraftAreaChildEntered)));
        CraftArea.Connect("child_exiting_tree", new Callable(this, nameof(OnCraftAreaChildExited)));
        if (StickerBook != null && StickerBook != newStickerBook)
        {
            StickerBook.QueueFree();
        }
        newStickerBook.SetNodeData(_stickerBookNodeData);
        newStickerBook.Initialize();
        StickerBook = newStickerBook;
        Hand.Initialize(RunInfo.PlayerCards);
        // Only hand cards subscribe to RequestPlay here; CompleteEvent unsubscribes the cards
        // listed in RunInfo.PlayerCards.
        foreach (var card in Hand.Cards)
        {
            card.RequestPlay += OnRequestPlay;
        }
        
        SetAllCardAndStickerInteraction(true);
        var itemSlotScene = GD.Load<PackedScene>("res://Core/CardEditor/ItemSlot.tscn");
        foreach (var itemId in RunInfo.SelectedItemIds)
        {
            var itemSlot = itemSlotScene.Instantiate<ItemSlot>();
            itemSlot.Initialize(itemId);
            ItemsContainer.AddChild(itemSlot);
        }
        UpdateSortIcons();
        
        // The reward runs as a separate coroutine, so initialization returns before the new card
        // is shown.
        CoroutineRunner.Run(GainNewCardBase());
    }

    /// <summary>
    /// Rebuilds the copies from scratch out of the hand cards plus the table cards.
    /// </summary>
    private void InitializeDeckView()
    {
        var deckViewCards = DeckViewCards.ToList();
        foreach (var card in deckViewCards)
        {
            // Removing the copy immediately matters because QueueFree frees it later; without
            // removal, DeckViewCards would still list the old copies during the rebuild.
            DeckContainer.RemoveChild(card);
            card.QueueFree();
        }

        var originalCards = Hand.Cards.ToList();
        originalCards.AddRange(CardArea.GetChildren().Where(c => c is Card).Cast<Card>());
        AddCardsToDeckView(originalCards);

        IsDeckViewInitialized = true;
    }

    public void AddCardsToDeckView(List<Card> cards)
    {
        foreach (var card in cards)
        {
            // Fresh copies are always new keys, so Dictionary.Add, which throws on a duplicate
            // key, does not fail here.
            var cardCopy = CardFactory.CreateCopy(card);
            DeckContainer.AddChild(cardCopy);
            cardCopy.SetEditMode(false);
            cardCopy.SetSelectable(true);
            cardCopy.SetSelected(!Hand.Cards.Contains(card));
            cardCopy.HoverEffectsEnabled = false;
            
            _deckViewToOriginalDictionary.Add(cardCopy, card);
        }

        if (!IsDeckViewInitialized)
        {
            _deckViewOrder = SortOrder.Descending;
            _deckViewSortType = SortType.Candy;
        }
        SortDeckView(_deckViewOrder, _deckViewSortType);
    }

    /// <summary>
    /// Reparenting to CardArea happens before the hand removes the card, so the card keeps a parent
    /// throughout; it is then animated to a sampled point.
    /// </summary>
    private void OnRequestPlay(Card card)
    {
        // Table cards raise RequestPlay too when dragged up; only a hand card is moved.
        if (!Hand.Cards.Contains(card)) return;
        card.Reparent(CardArea);
        Hand.RemoveCard(card);
        CoroutineRunner.Run(MoveCardToEditArea(card, _newCardArea.GlobalPosition + _cardPointSampler.GenerateNextPoint()));
    }

    /// <summary>
    /// Eases the card to its target over 0.15 seconds with an ease-out quad curve, with card
    /// processing paused during the move. Time advances by the process delta read after each yield;
    /// once the loop ends, input and edit mode are turned on and processing resumes.
    /// </summary>
    private IEnumerator MoveCardToEditArea(Card card, Vector2 globalPosition)
    {
        var target = globalPosition;
        var startPosition = card.GlobalPosition;
        var translation = target - startPosition;
        card.Rotation = 0;
        card.SetProcess(false);
        
        var timeToTarget = 0.15f;
        var timeElapsed = 0f;

        while (timeElapsed <= timeToTarget)
        {
            var ratio = timeElapsed / timeToTarget;
            card.GlobalPosition = startPosition + translation * EaseOutQuad.Eval(ratio);
            yield return null;
            timeElapsed += (float)GetProcessDeltaTime();
        }
        
        card.SetInputEnabled(true);
        card.SetEditMode(true);
        card.AnimationPlayer.Stop();

        card.SetProcess(true);
    }

    /// <summary>
    /// Shows the reward overlay for a new random card and waits for it. With detachAfter set to
    /// false, the card stays attached and can then be reparented to the table before the overlay is
    /// freed.
    /// </summary>
    private IEnumerator GainNewCardBase()
    {
        var card = CreateCardBase();

        var cardRewardOverlayScene = GD.Load<PackedScene>("res://Core/CardRewardOverlay/CardRewardOverlay.tscn");
        var instance = cardRewardOverlayScene.Instantiate<CardRewardOverlay>();
        AddChild(instance);
        yield return instance.ShowReward(card, detachAfter: false);

        card.Reparent(CardArea);
        RemoveChild(instance);
        instance.QueueFree();
        
        // Centres the card on the middle of FixArea's right edge. For example, FixArea at
        // (100,200) with size (400,300), scale 1, and a card of size (200,280) gives (100+400-100,
        // 200+150-140) = (400,210).
        var target = FixArea.GlobalPosition + new Vector2(FixArea.Size.X * FixArea.Scale.X, FixArea.Size.Y / 2) -
                      card.Size * card.Scale / 2;
        
        var startPosition = card.Position;
        var translation = target - startPosition;
        var timeToTarget = 0.15f;
        var timeElapsed = 0f;

        while (timeElapsed <= timeToTarget)
        {
            var ratio = timeElapsed / timeToTarget;
            card.Position = startPosition + translation * EaseOutQuad.Eval(ratio);
            yield return null;
            timeElapsed += (float)GetProcessDeltaTime();
        }

        
        card.SetInputEnabled(true);
        card.SetEditMode(true);
        card.AnimationPlayer.Stop();
    }


    /// <summary>
    /// _closing blocks repeated back presses from starting a second completion.
    /// </summary>
    private void OnEventCompleted()
    {
        if (_closing) return;
        CoroutineRunner.Run(CompleteEvent());
    }

    /// <summary>
    /// Hides the editor behind a day transition and detaches the old card list from RequestPlay. It
    /// rebuilds RunInfo.PlayerCards from the hand and the table, then waits until the transition's
    /// callback sets completed before removing the transition and raising EventCompleted.
    /// </summary>
    private IEnumerator CompleteEvent()
    {
        _closing = true;
        var completed = false;
        var dayTransitionScene = GD.Load<PackedScene>("res://Core/TransitionScreen/DayTransition.tscn");
        var instance = dayTransitionScene.Instantiate<DayTransition>();
        instance.Initialize(() => completed = true);
        // Expects the scene root's first child to be the StartScene.
        var startScene = GetTree().Root.GetChild<StartScene>(0);
        startScene.AddChild(instance);
        Visible = false;
        startScene.MoveMenusToFront();
        foreach (var card in RunInfo.PlayerCards)
        {
            card.AllowRefreshing = false;
            card.RequestPlay -= OnRequestPlay;
        }
        RunInfo.PlayerCards.Clear();
        // With a hand of [A,B] and table children [X,Y], GetAllPlayerCards yields B,A,Y,X, and
        // reversing it stores X,Y,A,B: table cards in child order, then hand cards in hand order.
        RunInfo.PlayerCards.AddRange(GetAllPlayerCards().Reverse());
        TutorialRunner.Running = false;
        while (!completed)
        {
            yield return null;
        }
        
        startScene.RemoveChild(instance);
        instance.QueueFree();
        
        EventCompleted?.Invoke();
    }
    
    /// <summary>
    /// Hand and table cards are made non-selectable and deselected; table cards also switch edit
    /// mode. StickerBook must already be assigned, because its edit mode is set last.
    /// </summary>
    public void SetAllCardAndStickerInteraction(bool enabled)
    {
        // Set interaction for each card in the hand
        foreach (var card in Hand.Cards)
        {
            card.SetInputEnabled(enabled);
            card.SetSelectable(false);
            card.SetSelected(false);
        }

        SetCardAreaInteraction(enabled);

        StickerBook.SetEditMode(enabled);
    }

    
    /// <summary>
    /// The hand is copied to an array first, so changes to the hand during lazy enumeration do not
    /// affect which hand cards are yielded.
    /// </summary>
    public IEnumerable<Card> GetAllPlayerCards()
    {
        // Iterate from the back to the front since cards are drawn from the back of the array in the crafting minigame
        var cards = Hand.Cards.ToArray();
        for (var i = cards.Length - 1; i >= 0; i--)
        {
            yield return cards[i];
        }

        foreach (var c in GetCardsInCardArea())
        {
            yield return c;
        }
    }

    /// <summary>
    /// Walks from the last child down, so a card leaving CardArea during iteration does not shift
    /// the indices still to be visited.
    /// </summary>
    public IEnumerable<Card> GetCardsInCardArea()
    {
        for (int i = CardArea.GetChildCount() - 1; i >= 0; i--)
        {
            if (CardArea.GetChild(i) is Card card)
            {
                yield return card;
            }
        }
    }
    
    /// <summary>
    /// Unlike SetAllCardAndStickerInteraction's hand loop, this also turns edit mode on or off for
    /// each table card.
    /// </summary>
    public void SetCardAreaInteraction(bool enabled)
    {
        for (int i = 0; i < CardArea.GetChildCount(); i++)
        {
            if (CardArea.GetChild(i) is Card card)
            {
                card.SetEditMode(enabled);
                card.SetInputEnabled(enabled);
                card.SetSelectable(false);
                card.SetSelected(false);
            }
        }
    }

    /// <summary>
    /// In the deck view, clearing only deselects the copies and nothing moves until the select
    /// button commits. Otherwise, every table card leaves edit mode and returns to the hand, and
    /// hand input is turned back on.
    /// </summary>
    private void OnClearTable()
    {
        if (_deckView.Visible)
        {
            foreach (var card in DeckViewCards)
            {
                card.SetSelected(false);
            }   
        }
        else
        {
            foreach (var card in GetCardsInCardArea())
            {
                card.SetEditMode(false);
                Hand.AddCard(card);
            }
            Hand.SetCardsInput(true);
        }
    }
}
