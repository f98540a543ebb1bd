/*
 * Abstract base for sticker effects. Initialize binds a sticker id and effect, and from then on
 * Cost, Data and Tags look up that id in GameDb.StickerRepository on every read. The description
 * overloads fall back on each other and end at the abstract GetDescription(quantity), so a
 * subclass must supply only that and GetKeywords. It can override any of the other hooks, whose
 * defaults are empty strings, zero or null. Protected helpers pick a Game.Source and count
 * counters or stickers for use in subclass logic.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public abstract class StickerEffectResource
{
    /// <summary>
    /// Cost and Data do not cache; each read calls the repository again with StickerId, which stays
    /// null until Initialize runs.
    /// </summary>
    public int Cost => GameDb.StickerRepository.GetSticker(StickerId).Cost;

    protected StickerRepository.StickerData Data => GameDb.StickerRepository.GetSticker(StickerId);
    public IEnumerable<string> Tags => Data.Tags;
    public virtual bool HideEffectLabelInCard => false;
    public virtual bool IgnoreStickerEffects => false;

    /// <summary>
    /// When Item1 is true, GetSource returns Item2 for both player and opponent; the default false
    /// leaves the normal choice in place.
    /// </summary>
    public (bool, Game.Source) OverrideSource = (false, Game.Source.GlobalEffect);
    public Sticker.Effect StickerEffect { get; private set; }


    public virtual int CandyCost => 1; // Default cost for all stickers

    public string StickerId { get; private set; }

    /// <summary>
    /// Uppercases the word and wraps it in BBCode bold and colour tags, e.g. "leaf" becomes
    /// "[b][color=FFDA10]LEAF[/color][/b]".
    /// </summary>
    public static string Keyword(string word) => $"[b][color=FFDA10]{word.ToUpper()}[/color][/b]";

    public abstract string GetDescription(int quantity);

    public virtual string GetDescription(int quantity, int iconSize) => GetDescription(quantity);
    public virtual string GetCardDescription(int quantity, Card card) => GetDescription(quantity);
    public virtual string GetCardSubDescription(int quantity) => string.Empty;
    public virtual string GetSubLabelType(int total) => string.Empty;

    /// <summary>
    /// The extra discard arguments are ignored unless overridden; the call falls through to the
    /// icon-size overload and, by default, on to GetDescription(quantity).
    /// </summary>
    public virtual string GetDiscardDescription(int quantity, List<Card> cardsToDiscard, int totalCardsInSelection, int iconSize) => GetDescription(quantity, iconSize);

    public virtual string GetDiscardEffectDescription(int quantity, List<Card> cards) => GetDescription(quantity);
    public virtual string GetDiscardEffectDescription(int quantity, List<Card> cards, int iconSize) => GetDiscardEffectDescription(quantity, cards);
    /// <summary>
    /// Default chain: after-selection, then with icon size, then without icon size, then
    /// GetDescription(quantity), so overriding any link changes all the links above it.
    /// </summary>
    public virtual string GetDiscardEffectDescriptionAfterSelection(int quantity, List<Card> cards, int iconSize) => GetDiscardEffectDescription(quantity, cards, iconSize);

    public abstract string[] GetKeywords(int quantity);
    public virtual string GetTypeLabel(int quantity) => string.Empty;

    public virtual string GetStickerIconLabel(int quantity) => string.Empty;
    public virtual string GetStickerLabel(int quantity) => string.Empty;
    public virtual string GetStickerTypeLabel(int quantity) => string.Empty;
    public virtual int GetStickerHoloCount(int total, int holo, int gold) => 0;
    public virtual int GetStickerGoldCount(int total, int holo, int gold) => 0;
    public virtual string GetStickerSubLabel(int quantity) => string.Empty;
    public virtual string GetStickerSubLabelType(int quantity) => string.Empty;

    public virtual void CopyValuesFrom(StickerEffectResource other)
    {
    }

    /// <summary>
    /// The base returns null rather than an empty list.
    /// </summary>
    public virtual List<StickerEffect> GetDisableEffects(Card card)
    {
        return null;
    }

    /// <summary>
    /// The override flag takes precedence over isPlayer, so a set override hides whether the player
    /// or the opponent acted.
    /// </summary>
    protected Game.Source GetSource(bool isPlayer)
    {
        if (OverrideSource.Item1)
        {
            return OverrideSource.Item2;
        }
        if (!isPlayer)
        {
            return Game.Source.Opponent;
        }

        return Game.Source.Player;
    }

    public void Initialize(string stickerId, Sticker.Effect stickerEffect)
    {
        StickerId = stickerId;
        StickerEffect = stickerEffect;
    }
    protected int GetLeafCounterQuantities(Game game, Counter.AreaFlags areaFlags)
    {
        return game.GetLeafCounterQuantities(areaFlags);
    }

    protected int GetShieldCounterQuantities(Game game, Counter.AreaFlags areaFlags)
    {
        return game.GetCounterCountOfType<ShieldCounter>(areaFlags);
    }

    protected int DifferentTypesOfPirateStickersOnCard(Card card)
    {
        var count = 0;
        // Adds one for every matching sticker returned by GetStickers, checked against the five
        // pirate effect types.
        foreach (var sticker in card.GetStickers())
        {
            if (sticker.Sticker.Resource is StickerEffect_PirateHat
                or StickerEffect_PirateHook
                or StickerEffect_PirateShip
                or StickerEffect_EyePatch
                or StickerEffect_PirateCannon
                )
            {
                count++;
            }
        }

        return count;
    }

    protected int SimilarStickerCount(Card card)
    {
        // Compares exact runtime types, so an effect derived from this class is not counted as
        // similar.
        return card.GetAllStickers().Count(x => x.Resource.GetType() == GetType());
    }
}
