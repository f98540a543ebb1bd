/*
 * Rolls for a goal whose odds fall and whose star payout rises with the number of visible stickers
 * placed after this one on the card. The payout starts from a fixed minimum of 4. DropChance and
 * GetGainStarTotal both use GetStickerCountAfter, so the tooltip matches what Resolve applies. On
 * success the goal animation and the star gain run together.
 */
using System.Collections;
using System.Linq;
using Godot;

public class StickerEffect_HockeyStick : StickerEffectResource, IResolvable
{
    protected int SuccessChanceDrop => int.Parse(Data.Parameters[0]);
    protected int GainHowManyStars => int.Parse(Data.Parameters[1]);
    protected int MinimumStarGain => 4;

    public override string GetDescription(int quantity) => Utu.Tr("STICKER_HOCKEYSTICK", 100, MinimumStarGain, GainHowManyStars * quantity);
    public override string GetCardDescription(int quantity, Card card) => Utu.Tr("STICKER_HOCKEYSTICK", DropChance(card), GetGainStarTotal(card, quantity), GainHowManyStars * quantity);
    public override string[] GetKeywords(int quantity) => new[] {"goal"};

    /// <summary>
    /// Each sticker after this one removes SuccessChanceDrop percent, with a floor of 0.
    /// </summary>
    int DropChance(Card card) => Mathf.Max(100 - SuccessChanceDrop*GetStickerCountAfter(card), 0);
    /// <summary>
    /// With 4 visible stickers and this one at index 1, two follow it. A drop of 25 then gives 50%,
    /// and a gain of 2 at quantity 1 pays 4 + 4 = 8.
    /// </summary>
    int GetGainStarTotal(Card card, int quantity) => MinimumStarGain + GainHowManyStars*GetStickerCountAfter(card)*quantity;

    int GetStickerCountBefore(Card card)
    {
        var stickers = card.GetStickerEffects().Where(s => s.Visible).OrderBy(e => e.Priority).ToList();
        for (int i = 0; i < stickers.Count; i++)
            if (stickers[i].StickerResourceType == this.GetType().ToString())
                return i;
        return 0;
    }
    
    /// <summary>
    /// Returns the number of visible stickers after the first match in Priority order, or 0 when
    /// none matches.
    /// </summary>
    int GetStickerCountAfter(Card card)
    {
        var stickers = card.GetStickerEffects().Where(s => s.Visible).OrderBy(e => e.Priority).ToList();
        for (int i = 0; i < stickers.Count; i++)
            if (stickers[i].StickerResourceType == this.GetType().ToString())
                return stickers.Count - 1 - i;
        return 0;
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // A roll from 0 to 100 scores when it is at most the chance.
        var randomNum = Mathf.RoundToInt(RunInfo.RNG.Randf()*100);
        var chance = DropChance(card);
        if (randomNum > chance)
            yield break; // drop

        yield return CoroutineRunner.WaitAll(
            card.PlayGoal(StickerId), 
            game.AddFav(GetGainStarTotal(card, quantity), isPlayer)
        );
    }
}
