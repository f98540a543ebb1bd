/*
 * Awards stars by chance on resolve, with the odds falling and the reward rising the later this
 * sticker sits among the card's visible stickers. GetStickerCountBefore supplies that position to
 * both DropChance and GetGainStarsTotal. GetCardDescription reports the per-card chance and
 * reward, while GetDescription always shows a chance of 100 and the minimum reward.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Godot;

/// <summary>
/// Basketball: 100% chance to get 25 stars, reduce chances by 25% each card played after this one.
/// </summary>
public class StickerEffect_Basketball : StickerEffectResource, IResolvable
{
    protected int SuccessChanceDrop => int.Parse(Data.Parameters[0]);
    protected int GainHowManyStars => int.Parse(Data.Parameters[1]);

    private int MinimumStarGain => int.Parse(Data.Parameters[2]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_BASKETBALL", 100, MinimumStarGain, GainHowManyStars * quantity);
    }

    public override string GetCardDescription(int quantity, Card card)
    {
        return Utu.Tr("STICKER_BASKETBALL", DropChance(card), GetGainStarsTotal(card, quantity), GainHowManyStars * quantity);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] { "goal" };
    }

    private int DropChance(Card card)
    {
        // Never below 0. For example, a step of 25 at position 3 gives 25, and position 4 or later
        // gives 0.
        return Mathf.Max(100 - SuccessChanceDrop*GetStickerCountBefore(card), 0);
    }

    private int GetGainStarsTotal(Card card, int quantity)
    {
        // Grows linearly with position and quantity. Minimum 5, gain 10, position 1, quantity 2
        // gives 5 + 20 = 25 stars.
        return MinimumStarGain + GainHowManyStars * GetStickerCountBefore(card) * quantity;
    }

    private int GetStickerCountBefore(Card card)
    {
        // Only visible effects count, ordered by Priority. The match is on the type-name string of
        // this runtime class, and the first match wins. No match returns 0, the same as first
        // place.
        var stickerEffects = card.GetStickerEffects().Where(s => s.Visible).OrderBy(e => e.Priority).ToList();

        for (var i = 0; i < stickerEffects.Count; i++)
        {
            if (stickerEffects[i].StickerResourceType == GetType().ToString())
            {
                return i;
            }
        }
        
        return 0;
    }

    private int GetStickerCountAfter(Card card)
    {
        var stickerEffects = card.GetStickerEffects().Where(s => s.Visible).OrderBy(e => e.Priority).ToList();

        for (var i = 0; i < stickerEffects.Count; i++)
        {
            if (stickerEffects[i].StickerResourceType == GetType().ToString())
            {
                return stickerEffects.Count - 1 - i;
            }
        }

        return 0;
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // The roll is rounded to an integer from 0 to 100. Rolls above dropRate stop here, so a
        // dropRate of 100 never stops, and a roll exactly equal to dropRate still passes.
        var random = Mathf.RoundToInt(RunInfo.RNG.Randf() * 100);
        var dropRate = DropChance(card);

        if (random > dropRate)
        {
            yield break;
        }

        // Runs the goal animation and the star gain together, and waits for both.
        yield return CoroutineRunner.WaitAll(
            card.PlayGoal(StickerId),
            game.AddFav(GetGainStarsTotal(card, quantity), isPlayer, false)
        );
    }
}
