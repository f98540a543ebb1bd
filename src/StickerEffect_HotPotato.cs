/*
 * Pays stars that shrink each turn the card is held. The value of IncrementCount persists on this
 * instance and grows at each end of turn while the payout is still positive. The end-of-turn
 * handler refreshes the card labels so the lower value shows.
 */
using System;
using System.Collections;
using Godot;

public class StickerEffect_HotPotato : StickerEffectResource, IResolvable, IOnStickerEndTurnResolvable, IHoldable
{
    protected int GainHowManyStars => int.Parse(Data.Parameters[0]);
    protected int LessStarsPerTurn => int.Parse(Data.Parameters[1]);

    public override string GetDescription(int quantity) => Utu.Tr("STICKER_HOTPOTATO", GetGainHowManyStars(quantity), GetLessStarsPerTurn(quantity));
    /// <summary>
    /// IncrementCount is subtracted without scaling, so the result can go negative.
    /// </summary>
    int GetGainHowManyStars(int quantity) => GainHowManyStars*quantity - IncrementCount;
    public override string[] GetKeywords(int quantity) => new[] {"hold"};

    public int IncrementCount { get; set; }
    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // Negative values are clamped, so resolving never removes stars.
        yield return game.AddFav(Math.Max(0, GetGainHowManyStars(quantity)), isPlayer);
    }

    public IEnumerator OnStickerEndTurnResolvable_Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // The decay stops once the payout reaches 0. With a gain of 5, a decay of 1 and quantity
        // 1, the payout after three turns is 2.
        if (GetGainHowManyStars(quantity) <= 0)
            yield break;
        IncrementCount += GetLessStarsPerTurn(quantity);
        card.UpdateAllLabels();
    }

    int GetLessStarsPerTurn(int quantity) => LessStarsPerTurn*quantity;
}
