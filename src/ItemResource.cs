/*
 * Base for item behavior: Initialize ties it to its Item node, Enable stores the game and side and
 * then lets the subclass subscribe in OnEnable, and Trigger routes OnTrigger through
 * Game.TriggerItem. Initialize and Enable must both run before Trigger, since it reads
 * ItemInstance and Game.
 */
using System;
using System.Collections;
using Godot;

public abstract class ItemResource
{
    protected Item ItemInstance { get; private set; }

    protected Game Game;
    protected bool IsPlayer;

    public void Initialize(Item itemInstance)
    {
        // A null node is rejected here rather than failing later inside Trigger.
        ItemInstance = itemInstance ?? throw new ArgumentNullException(nameof(itemInstance));
    }

    public abstract string GetDescription();

    /// <summary>
    /// Tooltip getters default to empty strings or zero counts, so subclasses override only the
    /// fields they show.
    /// </summary>
    public virtual string GetTypeLabel()
    {
        return string.Empty;
    }

    public virtual string GetStickerIconLabel()
    {
        return string.Empty;
    }

    public virtual string GetSubLabel()
    {
        return string.Empty;
    }

    public virtual string GetSubLabelType()
    {
        return string.Empty;
    }

    public virtual string GetStickerLabel()
    {
        return string.Empty;
    }

    public virtual string GetStickerTypeLabel()
    {
        return string.Empty;
    }

    public virtual int GetStickerHoloCount()
    {
        return 0;
    }
    public virtual int GetStickerGoldCount()
    {
        return 0;
    }

    public virtual string GetStickerSubLabel()
    {
        return string.Empty;
    }

    public virtual string GetStickerSubLabelType()
    {
        return string.Empty;
    }

    public abstract string[] GetKeywords();

    public IEnumerator Enable(Game game, bool isPlayer)
    {
        this.Game = game;
        IsPlayer = isPlayer;
        yield return OnEnable();
    }

    protected abstract IEnumerator OnEnable();

    public IEnumerator Trigger()
    {
        // OnTrigger is called here and its enumerator is handed to the game together with the item
        // node.
        return Game.TriggerItem(ItemInstance, OnTrigger());
    }

    public abstract IEnumerator OnTrigger();
}
