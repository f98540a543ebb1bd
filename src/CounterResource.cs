/*
 * Base for counter kinds: each supplies an Id, a default area, per-quantity tooltip texts and
 * coroutine hooks for creation, change and destruction. CreateVisualRepresentation instantiates
 * the Counter scene, binds it to this resource and returns the node with the Initialize coroutine.
 * That coroutine must be driven before any hook is attached. Quantity is read from the node, so it
 * only works after creation.
 */
using Godot;
using System.Collections;
using System.Collections.Generic;
using static Game;

public abstract class CounterResource
{
    Counter _visualRepresentation;

    public string Id { get; }
    public Counter.Area Area { get; }
    /// <summary>
    /// Looked up from the repository by Id on every access.
    /// </summary>
    protected CounterRepository.CounterData Data { get => GameDb.CounterRepository.GetCounter(Id); }
    /// <summary>
    /// Delegated to the visual node, so it fails before CreateVisualRepresentation has run.
    /// </summary>
    public int Quantity { get => _visualRepresentation.Quantity; }

    protected Game Game { get; private set; }

    protected CounterResource(string type, Counter.Area defaultArea)
    {
        Id = type;
        Area = defaultArea;
    }

    public abstract CounterResource CreateNew(Counter.Area area);
    public abstract string GetDescription(int quantity);
    public string GetDescription() => GetDescription(1);
    public abstract string[] GetKeywords(int quantity);

    /// <summary>
    /// Overridable texts default to empty strings; the holo and gold counts default to 0, so the
    /// tooltip flags stay false.
    /// </summary>
    public virtual string GetTypeLabel(int quantity) { return string.Empty; }
    public virtual string GetStickerIconLabel(int quantity) { return string.Empty; }
    public virtual string GetSubLabel(int quantity) { return string.Empty; }
    public virtual string GetSubLabelType(int total) { return string.Empty; }

    public virtual string GetStickerLabel(int quantity) { return string.Empty; }
    public virtual string GetStickerTypeLabel(int quantity) { return string.Empty; }
    public virtual int GetStickerHoloCount(int total, int holo, int gold) { return 0; }
    public virtual int GetStickerGoldCount(int total, int holo, int gold) { return 0; }
    public virtual string GetStickerSubLabel(int quantity) { return string.Empty; }
    public virtual string GetStickerSubLabelType(int quantity) { return string.Empty; }

    public (Counter, IEnumerator) CreateVisualRepresentation(Game game)
    {
        Game = game;
        // The scene is loaded on each call, and every call replaces the stored node and Game.
        PackedScene scene = GD.Load<PackedScene>("res://Core/CounterBar/Counter.tscn");
        _visualRepresentation = scene.Instantiate<Counter>();
        _visualRepresentation.Initialize(this);
        // Initialize is returned unstarted, so no hook is subscribed until the caller drives it.
        return (_visualRepresentation, Initialize());
    }

    public IEnumerator Initialize()
    {
        yield return OnVisualRepresentationCreated();
        // Subscribed only after OnVisualRepresentationCreated completes, so quantity changes made
        // before then reach no hook.
        _visualRepresentation.QuantityIncremented += delegate (int quantity, bool triggerEffects)
        {
            return CheckInvoke(triggerEffects, OnQuantityIncrement(quantity));
        };
        _visualRepresentation.QuantityDecremented += delegate (int quantity, bool triggerEffects)
        {
            return CheckInvoke(triggerEffects, OnQuantityDecrement(quantity));
        };

        _visualRepresentation.Destroyed += DestroyHandler;
        
        // The handler removes itself first, so a repeated Destroy does not run
        // OnVisualRepresentationDestroyed again.
        IEnumerator DestroyHandler()
        {
            _visualRepresentation.Destroyed -= DestroyHandler;
            yield return OnVisualRepresentationDestroyed();
        }
    }

    public IEnumerator AddQuantity(int quantity)
    {
        // Returns the node's coroutine, so nothing changes until the caller drives it.
        return _visualRepresentation.AddQuantity(quantity);
    }

    public virtual IEnumerator OnVisualRepresentationCreated() { yield break; }

    /// <summary>
    /// The hook's iterator is created eagerly but never enumerated when triggerEffects is false, so
    /// its body does not run at all.
    /// </summary>
    IEnumerator CheckInvoke(bool triggerEffects, IEnumerator enumerator)
    {
        if (!triggerEffects) yield break;
        yield return enumerator;
    }

    public virtual IEnumerator OnQuantityIncrement(int quantity) { yield break; }
    public virtual IEnumerator OnQuantityDecrement(int quantity) { yield break; }
    public virtual IEnumerator OnVisualRepresentationDestroyed() { yield break; }
    
}
