/*
 * Grants stars through AddFav, and the amount grows with every activation but is capped by a limit
 * that scales with quantity. TimesActivated is stored on the resource. It is raised after each
 * resolve and carried over by CopyValuesFrom, so later descriptions and resolves see the grown
 * amount.
 */
using System;
using System.Collections;
using Godot;

public class StickerEffect_Parasol : StickerEffectResource, IResolvable
{
    private int GainHowManyStars => int.Parse(Data.Parameters[0]);
    private int IncreaseForEachActivation => int.Parse(Data.Parameters[1]);
    private int StarsMaxLimit => int.Parse(Data.Parameters[2]);

    public int TimesActivated { get; set; }

    public override string GetCardDescription(int quantity, Card card)
    {
        return Utu.Tr("STICKER_GENERIC_INCREASE_POWER",
            GetGainHowManyStarsClamped(quantity), "[icon=star]",
            IncreaseForEachActivation, GetStarsMaxLimit(quantity), "[icon=star]"
        );
    }

    private int GetGainHowManyStarsClamped(int quantity)
    {
        // Keeps the gain between 0 and the scaled limit. For example, a raw gain of 12 against a
        // limit of 10 gives 10.
        return Mathf.Clamp(GetGainHowManyStars(quantity), 0, GetStarsMaxLimit(quantity));
    }

    private int GetStarsMaxLimit(int quantity)
    {
        // Uses integer division. A limit of 10 at quantity 3 gives 10 + 5 × 2 = 20, and a limit of
        // 5 at quantity 2 gives 5 + 2 = 7.
        return StarsMaxLimit + (StarsMaxLimit / 2 * (quantity - 1));
    }

    private int GetGainHowManyStars(int quantity)
    {
        // For example, a base of 2 at quantity 2, with 3 prior activations and an increase of 1,
        // gives 2 + 1 + 3 = 6.
        return GainHowManyStars
               + (quantity - 1)
               + (TimesActivated * IncreaseForEachActivation);
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_GENERIC_INCREASE_POWER",
            GetGainHowManyStarsClamped(quantity), "[icon=star]",
            IncreaseForEachActivation, GetStarsMaxLimit(quantity), "[icon=star]"
        );
    }

    public override string[] GetKeywords(int quantity)
    {
        return Array.Empty<string>();
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var stars = GetGainHowManyStarsClamped(quantity);
        yield return game.AddFav(stars, isPlayer);
        // The counter is raised after the stars are added, so this activation still pays the old
        // amount.
        ++TimesActivated;
        card.UpdateAllLabels();
    }

    public override void CopyValuesFrom(StickerEffectResource other)
    {
        if (other is StickerEffect_Parasol otherStickerEffect)
        {
            // Copies the value only when the other resource is also a Parasol; otherwise nothing
            // changes.
            TimesActivated = otherStickerEffect.TimesActivated;
        }
    }
}
