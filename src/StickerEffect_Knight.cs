/*
 * Knight sticker: when resolved, it grants fav scaled by how many visible stickers sit ahead of it
 * on the card, and shields scaled by how many sit behind it. Both counts come from the card's
 * visible sticker effects, sorted by Priority, with this sticker found by matching its type name.
 * The per-sticker amounts grow by two for each extra copy. GetCardDescription and Resolve call the
 * same total helpers, so the card text and the granted amounts follow one formula.
 */
using Godot;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class StickerEffect_Knight : StickerEffectResource, IResolvable
{
    protected int GainHowManyStars
    {
        get { return int.Parse(this.Data.Parameters[0]); }
    }

    protected int GainHowManyShields
    {
        get { return int.Parse(this.Data.Parameters[1]); }
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_KNIGHT", GainHowManyStars, GainHowManyShields);
    }

    public override string GetCardDescription(int quantity, Card card)
    {
        return Utu.Tr("STICKER_KNIGHT_CARD", GetGainHowManyStars(quantity), GetGainHowManyShields(quantity), GetGainHowManyStarsTotal(quantity, card), GetGainHowManyShieldsTotal(quantity, card));
    }

    private int GetGainHowManyShieldsTotal(int quantity, Card card)
    {
        // Shields use the count of stickers after this one, so a sticker in last place grants no
        // shields.
        return GetStickerCountAfter(card) * GetGainHowManyShields(quantity);
    }

    private int GetGainHowManyShields(int quantity)
    {
        // Each copy beyond the first adds two. With a base of 1 and quantity 3, this gives 1 + 2*2
        // = 5 shields per later sticker.
        return GainHowManyShields + 2 * (quantity - 1);
    }

    private int GetGainHowManyStarsTotal(int quantity, Card card)
    {
        // Stars use the count of stickers before this one. At index 2 of the sorted list with 3
        // stars each, that is 6.
        return GetStickerCountBefore(card) * GetGainHowManyStars(quantity);
    }

    private int GetGainHowManyStars(int quantity)
    {
        return GainHowManyStars + 2 * (quantity - 1);
    }

    public override string GetCardSubDescription(int quantity)
    {
        return new ShieldCounter(Counter.Area.Global).GetDescription(1);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] {"on lose fav"};
    }

    private int GetStickerCountBefore(Card card)
    {
        // Only visible stickers count, ordered by ascending Priority.
        List<StickerEffect> effects = card.GetStickerEffects().Where(s => s.Visible).OrderBy(e => e.Priority).ToList();
        for (int i = 0; i < effects.Count; i++)
        {
            if (effects[i].StickerResourceType == this.GetType().ToString())
            {
                // The index of the first match equals the number of visible stickers ahead of it.
                return i;
            }
        }

        // If no visible sticker of this type is found, the count is zero, and so is the total.
        return 0;
    }

    private int GetStickerCountAfter(Card card)
    {
        List<StickerEffect> effects = card.GetStickerEffects().Where(s => s.Visible).OrderBy(e => e.Priority).ToList();
        for (int i = 0; i < effects.Count; i++)
        {
            if (effects[i].StickerResourceType == this.GetType().ToString())
            {
                // Example: with five visible stickers and this one at index 1, 5 - 1 - 1 = 3 come
                // after it.
                return (effects.Count - 1) - i;
            }
        }

        return 0;
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        Counter.Area area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        // Fav is added first. Shields then go to the resolving side's area, not the global area
        // used for the sub-description text.
        yield return game.AddFav(GetGainHowManyStarsTotal(quantity, card), isPlayer);
        var source = GetSource(isPlayer);
        yield return game.AddCounters(new ShieldCounter(area), GetGainHowManyShieldsTotal(quantity, card), source, true);
    }
}
