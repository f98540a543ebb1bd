/*
 * Pays stars that weaken each time the sticker fires. TimesActivated is stored on the instance,
 * counts resolutions, and is copied by CopyValuesFrom. Each extra copy adds one star, and both
 * descriptions show the current payout.
 */
using System;
using System.Collections;
using Godot;

public class StickerEffect_IceCube : StickerEffectResource, IResolvable
{
    int GainHowManyStars => int.Parse(Data.Parameters[0]);
    int DecreaseForEachActivation => int.Parse(Data.Parameters[1]);

    public int TimesActivated { get; set; }

    public override string GetCardDescription(int quantity, Card card) => Utu.Tr("STICKER_GENERIC_DECREASE_POWER", GetGainStarsTotal(quantity), "[icon=star]", GetDecreasePowerPerActivation(quantity));
    public override string GetDescription(int quantity) => Utu.Tr("STICKER_GENERIC_DECREASE_POWER", GetGainStarsTotal(quantity), "[icon=star]", GetDecreasePowerPerActivation(quantity));

    /// <summary>
    /// The decrease per activation does not depend on quantity.
    /// </summary>
    int GetDecreasePowerPerActivation(int quantity) => DecreaseForEachActivation;
    int GetDecreasePowerTotal(int quantity) => TimesActivated*GetDecreasePowerPerActivation(quantity);
    /// <summary>
    /// With 5 stars, a decrease of 2 and quantity 1, successive payouts are 5, 3, 1, then 0 onward.
    /// </summary>
    int GetGainStarsTotal(int quantity) => Mathf.Max(0, GainHowManyStars + (quantity - 1) - GetDecreasePowerTotal(quantity));
    public override string[] GetKeywords(int quantity) => Array.Empty<string>();

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        int starsToAdd = GetGainStarsTotal(quantity);
        yield return game.AddFav(starsToAdd, isPlayer);
        // The count rises after the payout, so the first resolve pays the full amount.
        TimesActivated++;
        card.UpdateAllLabels();
    }

    /// <summary>
    /// Only the activation count carries over, and only from another IceCube instance. Other types
    /// leave it unchanged.
    /// </summary>
    public override void CopyValuesFrom(StickerEffectResource other)
    {
        if (other is StickerEffect_IceCube otherIceCube)
        {
            TimesActivated = otherIceCube.TimesActivated;
        }
    }
}
