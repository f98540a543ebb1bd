/*
 * Runs a card-battle match: the round loop, fav point changes with their animations, candy, board
 * tokens (counters) and their flower visuals, and the win or lose ending. TurnUpdate drives the
 * match. Each round it runs both turns, then FavBattle and the end-of-round actions, and it
 * repeats until FavBar reports the match over. Effects change state through AddFav, AddCandy and
 * AddCounters, which update the bars and visuals and raise the coroutine events. Shared state
 * includes the three per-area counter maps, the cached _activeFavPointCounter, the current _turn
 * and several per-turn or per-game tracking fields read by the achievement checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Godot;
using Vector2 = Godot.Vector2;

public partial class Game : Control, IEvent, IView {
    /// <summary>
    /// Coroutine that changes a side's fav by a signed amount. When that side is the one taking its
    /// turn, the points are animated one by one on a counter attached to the card being resolved.
    /// Otherwise, or when no counter can be had, the whole amount goes straight to the side's
    /// FavPointBar.
    /// </summary>
    public IEnumerator AddFav(int amount, bool isPlayer, bool skipCardAnimation = false, bool shielded = false) {
        // count the number of fav lost by opponent on this turn
        if (_turn is Turn.Player && !isPlayer && amount < 0) {
            // cannot remove more stars than we currently have
            _opponentStarsRemovedDuringPlayerTurn += Mathf.Min(Mathf.Abs(amount), GetFav(false));
        }

        // Only the side whose turn it is animates points on the card; changes to the other side
        // skip to the bar below.
        if (!skipCardAnimation && (
                (isPlayer && _turn is Turn.Player) || 
                (!isPlayer && _turn is Turn.Opponent))) {
            // A counter is created only for gains; a loss with no counter already present falls
            // through to the bar.
            if (TryGetActivaFavPointCounter(out var counter, amount > 0)) {
                if (isPlayer && amount > 0) {
                    // Gains are recorded in the run stats only on this animated path.
                    RunInfoStats.Data.FavGenerated += amount;
                }

                // Collapse sounds are thinned out for large amounts: if |amount| is three times
                // MaxFavToAnimate, the interval is 3 and only every third point, plus the final
                // one, plays its sound. Below MaxFavToAnimate the interval is 1 and every point
                // plays.
                int playInterval = Mathf.Max(1, Mathf.Abs(amount) / FavPointBar.MaxFavToAnimate);
                for (int i = 0; i < Mathf.Abs(amount); i++) {
                    if (amount > 0) {
                        bool isFinalPoint = i == amount - 1;
                        bool skipPlayCollapseSound = i % playInterval != 0 && isFinalPoint == false;
                        yield return counter.AddPoint(new FavPointData(shielded), skipPlayCollapseSound, isFinalPoint);
                    }
                    else if (amount < 0) {
                        // Losses first consume points still held on the counter, one per
                        // iteration.
                        if (counter?.FavCollection is { Count: > 0 }) {
                            // Also final when this destroys the counter's last point, since the
                            // remainder then goes to the bar.
                            bool isFinalPoint = i == Mathf.Abs(amount) - 1 || counter.FavCollection.Count == 1;
                            bool skipPlayCollapseSound = i % playInterval != 0 && isFinalPoint == false;
                            yield return counter.DestroyPoint(skipPlayCollapseSound, isFinalPoint);
                        }
                        else {
                            var favPointBar = isPlayer ? _playerFavPointBar : _npcFavPointBar;
                            // The counter ran dry, so the rest of the loss goes to the bar. With
                            // amount -5 and the counter emptied after two points (i is 2), -3 is
                            // taken from the bar.
                            yield return favPointBar.AddPoints(amount + i, shielded, false);
                            yield break;
                        }
                    }
                    else throw new Exception("AddFav but parameter 'amount' says 0");
                }
                // Gained points stay on the counter rather than the bar; GetFav counts them for as
                // long as the counter exists.
                yield break;
            }
        }

        FavPointBar favPointBar_ = isPlayer ? _playerFavPointBar : _npcFavPointBar;
        yield return favPointBar_.AddPoints(amount, shielded, false);
    }

    public FavPointBar GetFavPointBar(bool isPlayer) {
        return isPlayer ? _playerFavPointBar : _npcFavPointBar;
    }

    /**
     * Get the amount of fav points for either the player or the opponent + optionally include all animated fav point counters 
     */
    public int GetFav(bool isPlayer = true, bool excludeActiveFavCounters = false) {
        // Fav is the bar's points plus, for the side whose turn it is, the points still held on
        // the active card counter. For example, a bar of 4 and a counter of 2 during the player's
        // turn give 6 for the player, or 4 with excludeActiveFavCounters.
        int amount = (isPlayer ? _playerFavPointBar : _npcFavPointBar).Points;
        if (excludeActiveFavCounters) return amount;
        if ((isPlayer && _turn is Turn.Player) ||
            (!isPlayer && _turn is Turn.Opponent)) {
            // Passing false here only reads an existing counter and never creates one.
            if (GetActiveFavPointCounter(false) is {} favCounter) {
                amount += favCounter.FavCollection.Count;
            }
        }
        return amount;
    }

    /// <summary>
    /// Returns the cached counter if there is one. Otherwise, when creation is allowed, it reuses
    /// the first child under the resolving card's StarAnimationRoot or instantiates the VFX scene
    /// there, and caches the result in _activeFavPointCounter.
    /// </summary>
    private bool TryGetActivaFavPointCounter(out VFX_Number_FavPoint? favPointCounter, bool createIfNotExists = true) {
        if (_activeFavPointCounter is not null) {
            favPointCounter = _activeFavPointCounter;
            return true;
        }

        // Without permission to create, a missing counter is reported as false with a null result.
        if (_activeFavPointCounter is null && !createIfNotExists) {
            favPointCounter = null;
            return false;
        }

        // A counter has to be attached to a card, so creation fails when no card is being
        // resolved.
        if (_cardBeingResolved is null) {
            GD.Print($"Could not create fav point counter: {nameof(_cardBeingResolved)} == null");
            favPointCounter = null;
            return false;
        }
        
        var starAnimationContainer = _cardBeingResolved.StarAnimationRoot;
        // createIfNotExists is always true by this point, because the false case returned above.
        if (starAnimationContainer.GetChildCount() > 0) {
            _activeFavPointCounter = starAnimationContainer.GetChild<VFX_Number_FavPoint>(0);
        } else if (createIfNotExists) {
            var templateScene = GD.Load<PackedScene>("res://Art/VFX/VFX_Number_FavPoint.tscn");
            _activeFavPointCounter = templateScene.Instantiate<VFX_Number_FavPoint>();
            starAnimationContainer.AddChild(_activeFavPointCounter);
            // A high ZIndex keeps the counter drawn above the card's other visuals.
            _activeFavPointCounter.ZIndex = 999;
        }
        
        favPointCounter = _activeFavPointCounter;
        return true;
    }
    
    /**
     * Get an active fav point counter used to animate the card gaining or losing fav points. This may have already existed when the method is called,
     * or it will create a new one, depending on the 'createIfNotExists' flag.
     In either case, the instance returned is NOT set to 'disposeInSeconds'. That will be up to the caller. The instance will just continnue to exist on the 
     card itself until you dispose it yourself or call a function like 'DestroyPoint'. The fav values in this instance are NOT the fav counters leftover on the 
     board. They are counters generated as a result of a card dealing fav damage
     */
    public VFX_Number_FavPoint? GetActiveFavPointCounter(bool createIfNotExists = true) => TryGetActivaFavPointCounter(out var counter, createIfNotExists) ? counter : null;
    
    /// <summary>
    /// Coroutine that applies a signed candy change to one side's CandyBar. An amount of zero does
    /// nothing at all, not even the gained-candy events.
    /// </summary>
    public IEnumerator AddCandy(int amount, bool isPlayer, bool invokeGainedCandy = true) {
        if (amount == 0) yield break;
        CandyBar candyBar = isPlayer ? PlayerCandyBar : NpcCandyBar;
            
        // candy gained this turn is only interesting for the player
        if (isPlayer) {
            // This is a net total, so spending during the turn lowers it.
            _playerGainedCandyDuringThisTurn += amount;
        }
        
        if (isPlayer && amount < 0) {
            // update run info
            RunInfoStats.Data.CandySpent += Mathf.Abs(amount);
        }

        // While a DentistCounter token is on any area, the bar is given the limit read from a
        // fresh DentistCounter instance.
        if (GetCounterCountOfType<DentistCounter>(Counter.AreaFlags.All) > 0) {
            candyBar.AddCandy(amount, new DentistCounter().CandyLimit);
        } else {
            candyBar.AddCandy(amount);
        }

        // Handlers receive the signed amount, so spending also raises these events unless
        // invokeGainedCandy is false.
        if (invokeGainedCandy) yield return InvokeGainedCandyEvents(isPlayer, amount);
    }

    /// <summary>
    /// Runs the gained-candy handlers for one side in subscription order. Each handler's coroutine
    /// is yielded in turn, so each one finishes before the next starts.
    /// </summary>
    public IEnumerator InvokeGainedCandyEvents(bool isPlayer, int amount) {
        if (isPlayer) {
            if (PlayerGainedCandy is not null) {
                foreach (Func<int, IEnumerator> func in PlayerGainedCandy.GetInvocationList().Cast<Func<int, IEnumerator>>()) {
                    yield return func?.Invoke(amount);
                }
            }
        }
        else {
            if (NPCGainedCandy is not null) {
                foreach (Func<int, IEnumerator> func in NPCGainedCandy.GetInvocationList().Cast<Func<int, IEnumerator>>()) {
                    yield return func?.Invoke(amount);
                }
            }
        }
    }
    
    /// <summary>
    /// Lets one side remove tokens from the board, running onSelected after each removal. The
    /// player picks through the selection UI. For the opponent, the AI picks, and areaFlags and
    /// title are not used.
    /// </summary>
    public IEnumerator SelectCountersToRemove(bool isPlayer, Counter.AreaFlags areaFlags, int min, int max, Func<CounterResource, IEnumerator> onSelected, string? title, Func<CounterResource, bool>? canRemoveCheck = null) {
        if (isPlayer) {
            var _turnPhaseBefore = _playerTurnPhase;
            // Switching to SelectTokens and disabling End Turn keeps the player from ending the
            // turn in the middle of a selection.
            _playerTurnPhase = PlayerTurnPhase.SelectTokens;
            EndTurnButton.SetDisable(true);
            yield return SelectPlayerCountersToRemove(areaFlags, min, max, onSelected, title, canRemoveCheck);
            // The saved phase and the button come back only if it is still the player's turn when
            // the selection finishes.
            if (_turn == Turn.Player) {
                _playerTurnPhase = _turnPhaseBefore;
                EndTurnButton.SetDisable(false);
            }
        }
        else {
            yield return SelectOpponentCountersToRemove(min, max, onSelected, canRemoveCheck);
        }
    }

    /// <summary>
    /// Removes up to max tokens one at a time, asking the AI again after each removal so it sees
    /// the updated board. The loop stops early on a null pick, a pick rejected by canRemoveCheck,
    /// or a pick breaking one of the side rules below.
    /// </summary>
    private IEnumerator SelectOpponentCountersToRemove(int min, int max, Func<CounterResource, IEnumerator> onSelected, Func<CounterResource, bool>? canRemoveCheck) {
        for (int i = 0; i < max; i++) {
            var counter = _opponentAI.EvaluateCounterToRemove(this);
            // The null test comes first, so canRemoveCheck never receives null.
            if (counter is null || (canRemoveCheck?.Invoke(counter) ?? true) == false) {
                break;
            }
            
            // The AI may not take cat or poison tokens from the player's side, nor quest tokens
            // from its own side; such a pick ends the selection.
            if (counter is CatCounter catCounter && catCounter.Area == Counter.Area.Player) {
                GD.PrintErr($"Opponent tries to remove cat token from player side of the board");
                break;
            }
            
            if (counter is QuestCounter questCounter && questCounter.Area == Counter.Area.Opponent) {
                GD.PrintErr($"Opponent tries to remove quest token from their side of the board");
                break;
            }
            
            if (counter is PoisonCounter poisonCounter && poisonCounter.Area == Counter.Area.Player) {
                GD.PrintErr($"Opponent tries to remove poison token from player side of the board");
                break;
            }
            
            // The pick must match a counter on the board by area and id with quantity above zero.
            // If none matches, the whole coroutine stops.
            if (GetCounters(Counter.AreaFlags.All).Any(c => c.CounterResource.Area == counter.Area && c.CounterResource.Id == counter.Id && c.CounterResource.Quantity > 0) == false) {
                GD.PrintErr($"Opponent tried to remove a counter '{counter.Id}' that does not exist on the board");
                yield break;
            }
            
            // One token is removed per pick, attributed to the opponent, before the callback runs.
            yield return AddCounters(counter, -1, Source.Opponent);
            yield return onSelected?.Invoke(counter);
        }
    }


    // This function is used in rare cases to remove all played cards from the scene
    // without hiding them through scene transitions. For example when transitioning to the SelectCounter input state
    private IEnumerator HidePlayedCards() {
        // All disappear animations start first so that they play together. The second loop then
        // waits on each card in turn.
        foreach (var card in _cardFocusPoint.AllCards()) {
            card.Play_Disappear_Animation();
        }

        foreach (var card in _cardFocusPoint.AllCards()) {
            while (card.AnimationPlayer.IsPlaying()) {
                yield return null;
            }

            // A card is hidden only after its own animation has stopped.
            card.Visible = false;
        }
    }

    // This function is used in rare cases to show all played cards in the scene
    // after hiding them through scene transitions. For example when transitioning back from the SelectCounter input state
    private IEnumerator ShowPlayedCards() {
        // Cards are made visible before their appear animation starts, so the animation is seen.
        foreach (var card in _cardFocusPoint.AllCards()) {
            card.Visible = true;
            card.Play_Appear_Animation();
        }

        foreach (var card in _cardFocusPoint.AllCards()) {
            while (card.AnimationPlayer.IsPlaying()) {
                yield return null;
            }
        }
    }
    
    private IEnumerator SelectPlayerCountersToRemove(Counter.AreaFlags areaFlags, int min, int max,
        Func<CounterResource, IEnumerator> onSelected, string? title, Func<CounterResource, bool>? canRemoveCheck) {
        // Each counter the player picks loses one token before onSelected runs for it.
        yield return CounterSelection(max, areaFlags, title ?? Utu.Tr("GAME_REMOVE_COUNTERS_TAY_DEFAULT_TITLE"), RemoveSelectedCounter, min, canRemoveCheck);
        // CounterSelection moved the picked counters onto its panel; those still standing go back.
        foreach (var counter in _counterSelection.CardPoint.GetChildren().OfType<Counter>().Where(c => !c.IsQueuedForDeletion())) {
            // Counters emptied during selection are queued for deletion and skipped; the others
            // return to the effect bar of their own area.
            counter.Reparent(GetEffectBar(counter.CounterResource.Area).Container);
        }

        // Local callback for CounterSelection that removes one token on the player's behalf, then
        // forwards the counter to onSelected.
        IEnumerator RemoveSelectedCounter(CounterResource counter) {
            yield return AddCounters(counter, -1, Source.Player);
            yield return onSelected?.Invoke(counter);
        }
    }

    /// <summary>
    /// Adds up to quantity flower visuals for a token type to one side's flower container and waits
    /// until all their play animations finish. The scene for each counterId is loaded once and
    /// cached in _flowerEffects.
    /// </summary>
    public IEnumerator AddFlower(string counterId, Counter.Area area, int quantity) {
        if (_flowerEffects.TryGetValue(counterId, out var flowerEffectPrefab) == false) {
            flowerEffectPrefab = GD.Load<PackedScene>($"res://Core/FieldEffects/FieldEffect_{counterId}.tscn");
            _flowerEffects.Add(counterId, flowerEffectPrefab);
        }
        
        // Flowers exist only per side; the Global area throws.
        string side = area switch {
            Counter.Area.Global => throw new NotImplementedException("No flower container for Global area"),
            Counter.Area.Player => "Player_",
            Counter.Area.Opponent => "Opponent_",
            _ => throw new ArgumentOutOfRangeException()
        };

        List<IEnumerator> effects = new();
        
        // The container is found by its scene-unique name, e.g. "%Player_" + counterId +
        // "Container".
        var flowerContainer = GetNode("%" + side + counterId + "Container");
        // The first time a container is seen, it is registered and its visibility follows the
        // ReduceTokenVisuals setting.
        if (_flowerContainers.Contains(flowerContainer) == false) {
            var container = (Control)flowerContainer;
            _flowerContainers.Add(container);
            container.Visible = !GameSettings.Instance.ReduceTokenVisuals;
        }

        for (int i = 0; i < quantity; i++) {
            // fill "holes" in the effects from previous removals
            foreach (Node childContainer in flowerContainer.GetChildren()) {
                if (childContainer.GetChildCount() == 0) {
                    var effect = flowerEffectPrefab.Instantiate();
                    childContainer.AddChild(effect);
                    // The animation player is registered so sudden showdown can speed up idle
                    // flowers.
                    _flowerAnimationPlayers.Add(effect.GetNode<AnimationPlayer>("AnimationPlayer"));
                    // Play coroutines are collected rather than yielded so that all flowers
                    // animate at once.
                    effects.Add(effect.AsVfx().Play());
                    break;
                }
            }
        }

        yield return CoroutineRunner.WaitAll(effects.ToArray());
    }

    /// <summary>
    /// Clears flower visuals from the last slot down to the index endCounterQuantity, leaving that
    /// many slots at the front. With 5 slots and endCounterQuantity 2, slots 4, 3 and 2 are cleared
    /// and 0 and 1 are kept. Slots that are already empty are skipped.
    /// </summary>
    public IEnumerator RemoveFlower(string counterId, Counter.Area area, int endCounterQuantity, Counter.FlowerRemoveType removeType) {
        string side = area switch {
            Counter.Area.Global => throw new NotImplementedException("No flower container for Global area"),
            Counter.Area.Player => "Player_",
            Counter.Area.Opponent => "Opponent_",
            _ => throw new ArgumentOutOfRangeException()
        };
        
        var flowerContainer = GetNode("%" + side + counterId + "Container");
        List<IEnumerator> effects = new();
        var children = flowerContainer.GetChildren();
        for (int i = children.Count - 1; i >= endCounterQuantity; i--) {
            var child = children[i];
            if (child.GetChildCount() > 0) {
                var effect = child.GetChild(0);
                // Unregistered so the sudden-showdown speed-up no longer touches it.
                _flowerAnimationPlayers.Remove(effect.GetNode<AnimationPlayer>("AnimationPlayer"));
                effects.Add(effect.AsVfx().Remove(removeType));
            }
        }

        yield return CoroutineRunner.WaitAll(effects.ToArray());
    }
    
    /**
     * Adds amount tokens of the counter's type to its area: the intercept hooks run first and may
     * change the amount, then the visual is created if the type is absent, then the quantity is added.
     * The counter's own increment and decrement effects run unless triggerEffects is false, as in
     * Counter.AddQuantity.
     */
    public IEnumerator AddCounters<T>(T counter, int amount, Source source, bool triggerEffects = true) where T : CounterResource {
        if (InterceptAddCounters != null) {
            // Each intercept handler is invoked separately so every one can yield its own coroutine
            // and adjust the amount before the next sees it. Once a hook has reduced the amount to
            // zero, the rest of the hooks are skipped and the add is abandoned.
            foreach (var intercept in InterceptAddCounters.GetInvocationList().Cast<Func<CounterResource, int, Source, (IEnumerator, InterceptAddCountersResult)>>()) {
                if (amount == 0) {
                    yield break;
                }
                var (interceptCoroutine, result) = intercept(counter, amount, source);
                yield return interceptCoroutine;
                amount = result.AdjustedCountersCount;
            }
        }
        if (amount == 0) {
            yield break;
        }

        // During the player's turn the net change per area and token id is kept, e.g. +6 then +4
        // Snowflakes in one turn reach 10 and progress the achievement.
        if (_turn == Turn.Player) {
            TokenKey key = new TokenKey { Area = counter.Area, TokenId = counter.Id };
            _playerTurnTokenChangeTracker.TryAdd(key, 0);
            int turnTotal = _playerTurnTokenChangeTracker[key] += amount;
            if (counter.Id == "Snowflake" && turnTotal >= 10) {
                Achievement.AddTenSnowflakesDuringSingleTurn.Progress();
            }
        }

        var counters = counter.Area switch {
            Counter.Area.Global => _sharedCounters,
            Counter.Area.Player => _playerCounters,
            Counter.Area.Opponent => _opponentCounters,
            _ => throw new ArgumentOutOfRangeException()
        };
        var effectBar = GetEffectBar(counter.Area);
        Type counterType = counter.GetType();
        // Visuals are keyed by runtime type, so each area holds at most one Counter per token
        // type.
        if (!counters.TryGetValue(counterType, out Counter existingCounter)) {
            // A type that is absent cannot lose tokens, so a negative amount for it does nothing.
            if (amount <= 0) {
                yield break;
            }
            var (visual, createVisual) = counter.CreateVisualRepresentation(this);
            existingCounter = visual;
            // The creation coroutine finishes before the visual is registered and added to the
            // bar.
            yield return createVisual;

            existingCounter.QuantityDecremented += OnQuantityDecremented;
            counters.Add(counterType, existingCounter);
            effectBar.Container.AddChild(existingCounter);
            // The chicken-line tokens keep fixed slots at the front of the container: egg first,
            // then chicken, then hen.
            switch (counter) {
                case ChickenEggCounter:
                    existingCounter.GetParent().MoveChild(existingCounter, 0);
                    break;
                case ChickenCounter:
                    existingCounter.GetParent().MoveChild(existingCounter, 1);
                    break;
                case HenCounter:
                    existingCounter.GetParent().MoveChild(existingCounter, 2);
                    break;
            }
        }

        // Quantity changes after registration, so the decrement handler can already react to it.
        yield return existingCounter.AddQuantity(amount, triggerEffects);

        // Costs are refreshed before the achievement checks, which read the updated totals.
        CheckUpdateCardCosts(counter);
        if (PlayerItems.AllItems.Any(x => x.ItemId == "JackOLantern") && GetCounterCountOfType<SpiderWebCounter>(Counter.AreaFlags.Player) >= 5) {
            Achievement.HaveJackOLanternAndFiveSpiders.Progress();
        }
        if (GetCounterCountOfType<ShieldCounter>(Counter.AreaFlags.Player) >= 50) {
            Achievement.HaveAtLeast50ShieldTokens.Progress();
        }
        if (GetCounterCountOfType<CatCounter>(Counter.AreaFlags.Opponent) >= 5) {
            Achievement.Have5OrMoreCatTokensOnOpponentSide.Progress();
        }

        // An emptied token leaves its area: it is unregistered and its visual destroyed.
        IEnumerator OnQuantityDecremented(int quantity, bool effects) {
            // Runs after every decrement, but acts only once the quantity reaches zero. It unhooks
            // itself and removes the type from the map, so a later add creates a new visual.
            if (existingCounter.Quantity > 0) {
                yield break;
            }
            existingCounter.QuantityDecremented -= OnQuantityDecremented;
            counters.Remove(counterType);
            yield return existingCounter.Destroy();
        }
    }

    private void CheckUpdateCardCosts(CounterResource counterChanged) {
        // Only these token types change card costs, so other tokens skip the full refresh of costs
        // and labels.
        if (counterChanged is SnowflakeCounter or DayCounter or NightCounter or CandyTaxCounter) {
            UpdateAllCardCosts();
            UpdateAllCardLabels();
        }
    }

    /// <summary>
    /// Advances one side's chicken-line tokens: hens lay eggs, eggs become chickens and chickens
    /// become hens, with fav for each result. With 2 eggs, 1 chicken and 3 hens, eggs and chickens
    /// are cleared. Then 3 eggs (+3 fav), 2 chickens (+2 fav) and 1 more hen (+1 fav, 4 hens) are
    /// added.
    /// </summary>
    private IEnumerator EvolveChickenTokens(bool isPlayer) {
        Counter.Area counterArea = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        Counter.AreaFlags counterAreaFlag = isPlayer ? Counter.AreaFlags.Player : Counter.AreaFlags.Opponent;
        Source source = isPlayer ? Source.Player : Source.Opponent;
        
        
        Counter? chickenEggCounter = null;
        Counter? chickenCounter = null;
        Counter? henCounter = null;
        // Each area holds at most one visual per token type, so at most one of each is found.
        foreach (var counter in GetCounters(counterAreaFlag)) {
            if (counter.CounterResource is ChickenEggCounter eggCounter) {
                chickenEggCounter = counter;
            }
            else if (counter.CounterResource is ChickenCounter chicken) {
                chickenCounter = counter;
            }
            else if (counter.CounterResource is HenCounter hen) {
                henCounter = counter;
            }
        }

        // Counts are captured before any change, so the new tokens added below are not counted
        // again.
        int chickenEggCount = chickenEggCounter?.Quantity ?? 0;
        if (chickenEggCounter is not null) {
            // Eggs and chickens are emptied before the adds, so the new amounts replace the old
            // stacks instead of merging with them. Hens are never removed; they only gain.
            yield return AddCounters(chickenEggCounter.CounterResource, -chickenEggCount, source);
        }
        
        int chickenCount = chickenCounter?.Quantity ?? 0;
        if (chickenCounter is not null) {
            yield return AddCounters(chickenCounter.CounterResource, -chickenCount, source);
        }
        
        int henCount = henCounter?.Quantity ?? 0;
        if (henCount > 0) {
            yield return AddCounters(new ChickenEggCounter(counterArea), henCount, source);
            yield return AddFav(henCount, isPlayer);
        }
        
        if (chickenEggCount > 0) {
            yield return AddCounters(new ChickenCounter(counterArea), chickenEggCount, source);
            yield return AddFav(chickenEggCount, isPlayer);
        }
        
        if (chickenCount > 0) {
            yield return AddCounters(new HenCounter(counterArea), chickenCount, source);
            yield return AddFav(chickenCount, isPlayer);
        }
    }

    /// <summary>
    /// Recomputes the cost of every card in the player's and the opponent's piles, the cards at the
    /// focus point and the hand under PlayerDrawCardPoint.
    /// </summary>
    public void UpdateAllCardCosts() {
        foreach (var card in PlayerDiscard.Cards) {
            card.UpdateCardCost(this);
        }
        foreach (var card in PlayerDraw.Cards) {
            card.UpdateCardCost(this);
        }
        foreach (var card in PlayerHand.Cards) {
            card.UpdateCardCost(this);
        }
        foreach (var card in _cardFocusPoint.AllCards()) {
            // At the focus point, the second argument is true only for cards whose UniqueId is in
            // the player's run deck.
            card.UpdateCardCost(this, RunInfo.PlayerCards.Any(c => c.UniqueId == card.UniqueId));
        }
        foreach (Card card in PlayerDrawCardPoint.GetChild<Hand>(0).Cards) {
            card.UpdateCardCost(this);
        }
        
        // The opponent's piles pass false as the second argument.
        foreach (var card in NPCDiscard.Cards) {
            card.UpdateCardCost(this, false);
        }
        foreach (var card in NPCDraw.Cards) {
            card.UpdateCardCost(this, false);
        }
        foreach (var card in NPCHand.Cards) {
            card.UpdateCardCost(this, false);
        }
    }
    
    /**
     * Removes all counters with animation
     */
    public IEnumerator DestroyAllCounters(Counter.AreaFlags flags = Counter.AreaFlags.All) {
        // Quantities are captured first, and each counter is then emptied in random order using
        // the run's RNG. AddQuantity is called directly, so intercept hooks and the turn tracker
        // in AddCounters are bypassed.
        var counters = GetCounters(flags).Select(counter => (counter: counter, qty:counter.Quantity)).ToList();
        while (counters.Any()) {
            int index = RunInfo.RNG.RandiRange(0, counters.Count-1);
            var toRemove = counters[index];
            counters.RemoveAt(index);
            yield return toRemove.counter.AddQuantity(-toRemove.qty);
        }
    }

    /// <summary>
    /// Sums quantities, not visuals, over the chosen areas; the `is T` test also counts subclasses
    /// of T.
    /// </summary>
    public int GetCounterCountOfType<T>(Counter.AreaFlags flags = Counter.AreaFlags.All) where T : CounterResource {
        var counters = GetCounters(flags);
        int quantity = 0;
        foreach (var counter in counters) {
            if (counter.CounterResource is T) {
                quantity += counter.Quantity;
            }
        }

        return quantity;
    }

    public int GetLeafCounterQuantities(Counter.AreaFlags areaFlags) => GetLeafCounters(areaFlags).Sum(c => c.Quantity);
    /// <summary>
    /// Leaf counters are those whose exact type is one of the four flower types; subclasses do not
    /// match.
    /// </summary>
    public IEnumerable<CounterResource> GetLeafCounters(Counter.AreaFlags areaFlags) {
        var counters = GetCounters(areaFlags);
        foreach (var counter in counters) {
            var toType = counter.CounterResource.GetType();
            if (toType == typeof(DandelionCounter) || 
                toType == typeof(RoseCounter) ||
                toType == typeof(TulipCounter) || 
                toType == typeof(WaterLilyCounter)) {
                yield return counter.CounterResource;
            }
        }
    }

    /// <summary>
    /// Builds a new list on each call, in the order Global, Player, Opponent, so callers can change
    /// it without touching the maps.
    /// </summary>
    public List<Counter> GetCounters(Counter.AreaFlags flags = Counter.AreaFlags.All) {
        List<Counter> counters = new();
        
        if (flags.HasFlag(Counter.AreaFlags.Global))
            counters.AddRange(_sharedCounters.Values);
        if (flags.HasFlag(Counter.AreaFlags.Player))
            counters.AddRange(_playerCounters.Values);
        if (flags.HasFlag(Counter.AreaFlags.Opponent))
            counters.AddRange(_opponentCounters.Values);

        return counters;
    }

    public bool TryGetRandomCounter(out Counter? counter) => TryGetRandomCounter(Counter.AreaFlags.All, out counter);

    /// <summary>
    /// Picks uniformly among counter visuals, not weighted by token quantity; Godot's RandiRange
    /// includes both ends, hence Count - 1.
    /// </summary>
    public bool TryGetRandomCounter(Counter.AreaFlags flags, out Counter? counter) {
        var counters = GetCounters(flags);
        if (!counters.Any()) {
            counter = null;
            return false;
        }
        
        int index = RunInfo.RNG.RandiRange(0, counters.Count-1);
        counter = counters[index];
        return true;
    }

    public Card[] PeekCards(bool isPlayer, int amount) {
        Card[] cards = new Card[amount];
        if (isPlayer) {
            // The result is whatever the pile's PeekCards returns; the array allocated above is
            // replaced.
            cards = PlayerDraw.PeekCards(amount);
        } else {
            cards = NPCDraw.PeekCards(amount);
        }
        return cards;
    }

    /// <summary>
    /// The player draws the whole batch in one call, while the NPC draws one card per call.
    /// </summary>
    public IEnumerator DrawCards(bool isPlayer, int amount = 1) {
        if (isPlayer) {
            yield return DrawCardsPlayer(amount);
        } else {
            for (int i = 0; i < amount; i++) {
                yield return DrawCardNPC();
            }
        }
    }


    /// <summary>
    /// Called at a turn's end: if no card was played, fever drops by 1, credited to the side whose
    /// turn it is, and that side's did-not-play handlers run. The played flag is reset in every
    /// case, so each turn starts clear.
    /// </summary>
    private IEnumerator CheckForFeverDecrease() {
        if (_turn == Turn.None) {
            GD.PrintErr("TURN is NONE. Expected to be something else!");
            _cardPlayedThisTurn = false;
        }
        else {
            if (_cardPlayedThisTurn == false) {
                yield return FeverBar.AddFever(-1, _turn == Turn.Player ? FeverBar.FeverSource.Player : FeverBar.FeverSource.Opponent);
                // some cards may be able to react to not playing card
                if (_turn == Turn.Player) {
                    if (PlayerDidNotPlayCardThisTurn is not null) {
                        foreach (Func<IEnumerator> func in PlayerDidNotPlayCardThisTurn.GetInvocationList().Cast<Func<IEnumerator>>()) {
                            yield return func?.Invoke();
                        }
                    }
                }
                else if (_turn == Turn.Opponent) {
                    if (OpponentDidNotPlayCardThisTurn is not null) {
                        foreach (Func<IEnumerator> func in OpponentDidNotPlayCardThisTurn.GetInvocationList().Cast<Func<IEnumerator>>()) {
                            yield return func?.Invoke();
                        }
                    }
                }
            }
            _cardPlayedThisTurn = false;
        }
    }


    /// <summary>
    /// Main match coroutine. It runs start-up once, then loops rounds until FavBar reports the
    /// match over, or until sudden showdown is active and the fav is no longer even. Then it plays
    /// the lose sequence or EndGameToWin.
    /// </summary>
    private IEnumerator TurnUpdate() {
        GD.Print("Turn update");
        if (GameStarted is not null) {
            foreach (Func<IEnumerator> func in GameStarted.GetInvocationList().Cast<Func<IEnumerator>>()) {
                yield return func?.Invoke();
            }
        }

        if (RunInfo.IsBossDay) {
            MusicManager.PlayMusic("Music_CardCombat_Boss");
        }
        else {
            MusicManager.PlayMusic("Music_CardCombat");
        }
        
        // Shuffling, dialogue and idle poses are skipped on a tutorial run.
        if (TutorialRunner.IsOnTutorialRun == false) {
            PlayerDraw.Shuffle();
            NPCDraw.Shuffle();
            DialogueRunner.EndDialogueEvent();
            DialogueRunner.StartDialogueEvent("Combat", Opponent.GetStoryEventContext());
            yield return DialogueRunner.TryStartDialogue("CombatStart", this);
            _playerCharacter.Play_Idle();
            _opponentCharacter.Play_Idle();
        }

        yield return _battleStartPopup.Appear();
        
       
        // The opponent is handled before the player at each start-up step: early item enabling,
        // the starting hand, and full item enabling.
        yield return OpponentItems.EarlyEnableItems();
        yield return PlayerItems.EarlyEnableItems();
        
        yield return DrawCards(false, GameDb.Rules.StartHandSize);
        yield return DrawCards(true, GameDb.Rules.StartHandSize);
        
        yield return OpponentItems.EnableItems();
        yield return PlayerItems.EnableItems();

        if (StartingHandsAreDrawn is not null) {
            foreach (Func<IEnumerator> func in StartingHandsAreDrawn.GetInvocationList().Cast<Func<IEnumerator>>()) {
                yield return func?.Invoke();
            }
        }

        // Once sudden showdown is active, the first round that ends with uneven fav ends the
        // match.
        while(FavBar.IsMatchOver() == false && (!IsSuddenShowdown || FavBar.IsEven())) {
            _roundNumber++;
            RoundNumber.Text = Utu.Tr("GAME_ROUNDNUMBER", _roundNumber);
            int suddenShowdownStartRound = GameDb.Rules.SuddenShowdownStartRound;
            int suddenShowdownWarningRounds = GameDb.Rules.SuddenShowdownWarningRounds;
            // In the start round, showdown begins, its tutorial steps run in order and idle
            // flowers play at triple speed.
            if (_roundNumber == suddenShowdownStartRound) {
                FavBar.StartSuddenShowdown();
                yield return _suddenShowdownStart.Appear();
                if (!TutorialRunner.HasCompletedCheckpoint("SuddenShowdown-1")) {
                    TutorialRunner.Running = true;
                }

                yield return TutorialRunner.TryRun("SuddenShowdown-1", this);
                yield return TutorialRunner.TryRun("SuddenShowdown-2", this);
                yield return TutorialRunner.TryRun("SuddenShowdown-3", this);
                yield return TutorialRunner.TryRun("SuddenShowdown-4", this);
                TutorialRunner.Running = false;
                foreach (var flowerAnimationPlayer in _flowerAnimationPlayers) {
                    // Make all flowers grow faster!
                    if (flowerAnimationPlayer.CurrentAnimation.Contains("Idle")) {
                        flowerAnimationPlayer.SpeedScale = 3;
                    }
                }
            } else if (_roundNumber < suddenShowdownStartRound && _roundNumber >= suddenShowdownStartRound - suddenShowdownWarningRounds) {
                yield return _suddenShowdownCountdown.Appear(suddenShowdownStartRound - _roundNumber);
            }

            // Read once per round so that both turns of the round follow the same order even if
            // the field changes during the first turn.
            bool opponentGoesFirst = _opponentGoesFirst;
            if (opponentGoesFirst) {
                yield return OpponentTurn();
            }
            else {
                yield return StartTurnPlayer();
            }

            if (opponentGoesFirst) {
                yield return StartTurnPlayer();
            }
            else {
                yield return OpponentTurn();
            }
            yield return TutorialRunner.TryRun("Combat-FavBar-1", this);
            yield return FavBattle();
            yield return TutorialRunner.TryRun("Combat-FavBar-2", this);
            
            if (FavBar.PlayerIsOnePointAwayFromLosing()) {
                _wasOnePointAwayFromLosing = true;
            }

            // Reads only the opponent's bar, excluding card counters; any point there sets the
            // flag that the boss achievement in EndGameToWin checks.
            if (GetFav(false, true) > 0) {
                _playerHasLostFavThisGame = true;
            }
            
            yield return ActivateEndOfRoundActions();

            yield return WaitForCoroutineQueue();
        }
        
        
        // Fav bars and any card counter are hidden before the result animations.
        _playerFavPointBar.Visible = false;
        _npcFavPointBar.Visible = false;
        if (_activeFavPointCounter is not null) {
            _activeFavPointCounter.Visible = false;
        }
        
        // The win path is in EndGameToWin. If neither side leads, neither ending plays.
        if (FavBar.IsPlayerInLead()) {
            yield return EndGameToWin();
        }
        else if (FavBar.IsOpponentInLead()) {
            yield return new WaitForSeconds(1);
            MusicManager.PlayMusic("Music_CardCombat_Lose");
            FavBar.AnimationPlayer.Play("FavBar_Lose_Animation");
            while (FavBar.AnimationPlayer.IsPlaying()) {
                yield return null;
            }
            _matchLoseScreen.Appear();
            _playerCharacter.Play_Lost();
            _opponentCharacter.Play_Win();
            if (RunInfo.CoreLoopState.TryGetActiveSectionState(out var sectionState) == false) {
                GD.PrintErr($"Failed to get active state. Could not set 'Lost' status");
            }
            else {
                sectionState.State = CoreLoopSectionState.EState.Lost;
            }
            // A loss marks the active section Lost and costs one Motivation.
            RunInfo.Motivation--;
            // The dialogue runs as a separate coroutine kept in _endDialogueCoroutine so that Win
            // can stop it later.
            _endDialogueCoroutine = new Coroutine(DialogueRunner.TryStartDialogue("CombatLose", this));
            CoroutineRunner.Run(_endDialogueCoroutine);
        }
    }
    
    /// <summary>
    /// Plays the win sequence: victory actions, music, the win animation, the screen, the poses and
    /// the win dialogue, then the win achievements. It hides the fav visuals itself as well, since
    /// it is public and can be called outside TurnUpdate.
    /// </summary>
    public IEnumerator EndGameToWin() {
        _playerFavPointBar.Visible = false;
        _npcFavPointBar.Visible = false;
        if (_activeFavPointCounter is not null) {
            _activeFavPointCounter.Visible = false;
        }
        yield return ActivateVictoryActions();
        yield return new WaitForSeconds(1);
        MusicManager.PlayMusic("Music_CardCombat_Win");
        FavBar.AnimationPlayer.Play("FavBar_Win_Animation");
        while (FavBar.AnimationPlayer.IsPlaying()) {
            yield return null;
        }
        FavBar.Hide();
        _matchWinScreen.Appear();
        _playerCharacter.Play_Win();
        _opponentCharacter.Play_Lost();
        _endDialogueCoroutine = new Coroutine(DialogueRunner.TryStartDialogue("CombatWin", this));
        CoroutineRunner.Run(_endDialogueCoroutine);

        Achievement.GetStarterPackAchievementData(RunInfo.ChosenStarterPackId)?.Progress();
        Achievement.Win1000CardBattles.Progress();
        // Achievements.AddProgress returns true when it recorded progress, and only then are the
        // variation victories checked.
        if (Achievements.AddProgress(Opponent.StatName)) {
            Achievement.CheckToProgressVariationVictories();
        }

        if (IsSuddenShowdown) {
            Achievement.WinDuringSuddenShowdown.Progress();
        }

        if (_wasOnePointAwayFromLosing) {
            Achievement.WasOnePointAwayFromLosingTurnAround.Progress();
        }

        // Final-boss check: week 3, exactly one completed combat section (not counting the reward
        // and schedule events), and no items held.
        if (RunInfo.Week == 3 &&
            RunInfo.CoreLoopState.SectionStates.Count(state => state is {State: CoreLoopSectionState.EState.CompletedOrWin, EventId: not "_CombatReward" and not "ScheduleSelection"} && 
                                                               GameDb.EventsRepository.GetEventData(state.EventId)!.EventTypeId == EventTypes.Combat) == 1 &&
            PlayerItems.AllItems.Any() == false) {
            Achievement.WinFinalBossWithNoToys.Progress();
        }

        // A round-one win also counts toward the boss achievements when the opponent's Id contains
        // "Boss". The no-fav-lost achievement further needs the flag set in TurnUpdate to be
        // false.
        if (_roundNumber == 1) {
            Achievement.WinMatchRoundOne.Progress();
            if (Opponent.Id.Contains("Boss")) {
                if (!_playerHasLostFavThisGame) {
                    Achievement.WinBossWithoutEverLosingFav.Progress();
                }
                Achievement.WinBossMatchRoundOne.Progress();
            }
        }
        
    }

    /// <summary>
    /// Leaves the match. It stops the end dialogue coroutine's stack, ends dialogue and tutorials
    /// and clears the coroutine runner, in that order, before raising EventCompleted.
    /// </summary>
    public void Win() {
        CoroutineRunner.StopStackListCoroutineStackContainingCoroutine(_endDialogueCoroutine);
        DialogueRunner.EndDialogueEvent();
        TutorialRunner.Running = false;
        CoroutineRunner.Clear();
        EventCompleted?.Invoke();
    }

    public CardPile GetHand(bool isPlayer)
    {
        return isPlayer ? PlayerHand : NPCHand;
    }
}
