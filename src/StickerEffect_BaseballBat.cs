/*
 * Lets a side that has stars remove counters from any area, up to a quantity-scaled maximum. Each
 * removal costs that side one star. The selection is skipped entirely when the side has no stars.
 * A validation callback blocks further picks once the side's stars reach 0.
 */
using System.Collections;
using System.Collections.Generic;
using Godot;

/// <summary>
/// Baseball Bat: Remove the baseball token from the counter panel to get 1 star, up to a limit of 5 times at a time.
/// </summary>
public class StickerEffect_BaseballBat : StickerEffectResource, IResolvable
{
    protected int HowManyTimes => int.Parse(Data.Parameters[0]);
    protected int RemoveHowManyTokensPerStarRemoved => 1;

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_BASEBALLBAT", RemoveHowManyTokensPerStarRemoved, GetHowManyTimes(quantity));
    }

    private int GetHowManyTimes(int quantity)
    {
        return HowManyTimes * quantity;
    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] { "convert" };
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var tokensRemoved = 0;

        // For example, 5 times with quantity 2 allows up to 10 removals. The minimum passed is 0,
        // so removing nothing is allowed.
        var maxCount = GetHowManyTimes(quantity);

        if (game.GetFav(isPlayer) > 0)
        {
            yield return game.SelectCountersToRemove(isPlayer, Counter.AreaFlags.All, 0, maxCount,
                c =>
                {
                    tokensRemoved++;
                    // Each removed counter returns a coroutine that subtracts one star from the
                    // resolving side.
                    return game.AddFav(-1, isPlayer, false);
                },
                Utu.Tr("GAME_REMOVEUPTOXTOKENS_TITLE", maxCount),
                 c =>
                 {
                     // Checked on every pick, so stars can run out partway through a selection.
                     // The message is shown only when the player is selecting, not for the
                     // opponent.
                     if (game.GetFav(isPlayer) <= 0)
                     {
                         if (isPlayer)
                         {
                             game.MessageCard.ShowMessage(Utu.Tr("MESSAGECARD_NOTENOUGHFAV"));
                         }

                         return false;
                     }

                     return true;
                 });
        }
    }
}
