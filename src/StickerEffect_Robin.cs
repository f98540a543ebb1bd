/*
 * On each draw, grants fav that starts at GainHowManyStars per copy. It rises by
 * IncreaseForEachActivation per copy for every earlier activation and is clamped to StarsMaxLimit
 * per copy. TimesActivated holds that history, is bumped after each payout and is carried over by
 * CopyValuesFrom. Both descriptions repeat the payout formula, so they must stay in step with
 * OnDraw_Resolve.
 */
using System.Collections;
using System.Collections.Generic;
using Godot;


public partial class StickerEffect_Robin : StickerEffectResource, IOnDrawResolvable
{
    private int GainHowManyStars { get { return int.Parse(Data.Parameters[0]); } }
    private int IncreaseForEachActivation { get { return int.Parse(Data.Parameters[1]); } }
    private int StarsMaxLimit { get { return int.Parse(Data.Parameters[2]); } }

    /// <summary>
    /// Number of completed on-draw payouts; it feeds the growing payout and the shown text.
    /// </summary>
    public int TimesActivated { get; set; }

    public override string GetCardDescription(int quantity, Card card)
    {
        return Utu.Tr("STICKER_ROBIN", Mathf.Clamp(quantity * GainHowManyStars + quantity * TimesActivated * IncreaseForEachActivation, 0, StarsMaxLimit * quantity), "[icon=star]", quantity * IncreaseForEachActivation, quantity * StarsMaxLimit, "[icon=star]");

    }

    public override string GetDescription(int quantity)
    {
        // The text shows the next draw's payout together with the per-activation increase and the
        // cap, all scaled by quantity.
        return Utu.Tr("STICKER_ROBIN", Mathf.Clamp(quantity * GainHowManyStars + quantity * TimesActivated * IncreaseForEachActivation, 0, StarsMaxLimit * quantity), "[icon=star]", quantity * IncreaseForEachActivation, quantity * StarsMaxLimit, "[icon=star]");
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "on draw" };
    }

    public override void CopyValuesFrom(StickerEffectResource other)
    {
        // State is copied only from another Robin; any other source leaves TimesActivated
        // unchanged.
        if (other is StickerEffect_Robin otherRobin)
        {
            TimesActivated = otherRobin.TimesActivated;
        }
    }

    public IEnumerator OnDraw_Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // e.g. Gain 2, Increase 1, Max 5 and quantity 1: the third draw (TimesActivated 2) pays 4,
        // and the fifth would pay 6 but is clamped to 5.
        int stars = Mathf.Clamp(quantity * GainHowManyStars + TimesActivated * IncreaseForEachActivation * quantity, 0, StarsMaxLimit * quantity);
        yield return game.AddFav(stars, isPlayer);
        // Incremented after paying, so the first draw pays the base amount.
        TimesActivated++;
        card.UpdateAllLabels();
    }
}
