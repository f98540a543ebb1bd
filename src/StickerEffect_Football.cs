/*
 * Rolls for a goal when the card resolves. The odds fall and the candy payout rises with the
 * number of visible stickers placed ahead of this one on the card. GetStickerCountBefore feeds
 * both DropChance and GetGainCandy, so the card tooltip and Resolve work out the same numbers.
 * GetDescription shows the base 100% chance and the minimum candy instead.
 */
using System.Collections;
using System.Linq;
using Godot;

public class StickerEffect_Football : StickerEffectResource, IResolvable
{
    protected int SuccessChanceDrop => int.Parse(Data.Parameters[0]);
    protected int GainHowManyCandy => int.Parse(Data.Parameters[1]);
    protected int MinimumCandyAmount => int.Parse(Data.Parameters[2]);

    public override string GetDescription(int quantity) => Utu.Tr("STICKER_FOOTBALL", 100, MinimumCandyAmount, GainHowManyCandy * quantity);
    public override string GetCardDescription(int quantity, Card card) => Utu.Tr("STICKER_FOOTBALL", DropChance(card), GetGainCandy(card, quantity), GainHowManyCandy * quantity);
    public override string[] GetKeywords(int quantity) => new[] {"goal"};

    /// <summary>
    /// Each sticker ahead removes SuccessChanceDrop percent, with a floor of 0. With a drop of 20
    /// and two stickers ahead, the chance is 60.
    /// </summary>
    int DropChance(Card card) => Mathf.Max(100 - SuccessChanceDrop*GetStickerCountBefore(card), 0);
    /// <summary>
    /// With a minimum of 3, a gain of 2, two stickers ahead and quantity 1, the payout is 3 + 2*2*1
    /// = 7.
    /// </summary>
    int GetGainCandy(Card card, int quantity) => MinimumCandyAmount + GainHowManyCandy*GetStickerCountBefore(card)*quantity;

    /// <summary>
    /// Orders visible stickers by Priority and returns the index of the first one whose type
    /// matches this runtime type. That index is the count of visible stickers before it, and the
    /// result is 0 when none matches.
    /// </summary>
    int GetStickerCountBefore(Card card)
    {
        var stickers = card.GetStickerEffects().Where(s => s.Visible).OrderBy(e => e.Priority).ToList();
        for (int i = 0; i < stickers.Count; i++)
            if (stickers[i].StickerResourceType == this.GetType().ToString())
                return i;
        return 0;
    }
    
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
        // The roll rounds to a value from 0 to 100. The goal scores when the roll does not exceed
        // the chance, so a chance of 100 always scores.
        var randomNum = Mathf.RoundToInt(RunInfo.RNG.Randf()*100);
        var chance = DropChance(card);
        if (randomNum > chance)
            yield break; // drop

        // The goal animation and the candy gain run in parallel, and the coroutine waits for both.
        yield return CoroutineRunner.WaitAll(
            card.PlayGoal(StickerId), 
            game.AddCandy(GetGainCandy(card, quantity), isPlayer)
        );
    }
}
