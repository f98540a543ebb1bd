/*
 * Gathers rewards from up to three sources into one list and grants them together through the
 * overlay. The sources are every unlocked entry of a guaranteed pool, a number of random draws
 * from a second pool, and a coin entry. An empty pool name skips that source.
 */
using Godot;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class StorySelection_GainReward : StorySelection
{
    string RewardPool => Entry.Parameters[0];
    int Amount => int.Parse(Entry.Parameters[1]);
    string QuaranteedRewardPool => Entry.Parameters[2];
    /// <summary>
    /// Parsed on every run, so parameter 3 must exist and be numeric even when no coins are meant.
    /// </summary>
    int Coins => int.Parse(Entry.Parameters[3]);

    public override IEnumerator Run()
    {
        var rewardList = new List<RewardPoolRepository.RewardPoolRepositoryEntry>();

        if (!string.IsNullOrEmpty(QuaranteedRewardPool))
        {
            var grantedRewardPool = GameDb.RewardPoolRepository.GetRewardPool(QuaranteedRewardPool).GetUnlocked();
            rewardList.AddRange(grantedRewardPool);
        }

        if (!string.IsNullOrEmpty(RewardPool))
        {
            // Each draw queries the pool again, and a failed draw throws, dropping everything
            // gathered so far.
            for (int i = 0; i < Amount; i++)
            {
                if (!GameDb.RewardPoolRepository.GetRewardPool(RewardPool).TryGetRandom(null, null, out var reward))
                {
                    throw new Exception("failed to get reward");
                }
                rewardList.Add(reward);
            }
        }

        if (Coins > 0)
        {
            // The coin amount travels as the entry's RewardId string, matching how other coin
            // rewards are passed.
            rewardList.Add(new RewardPoolRepository.RewardPoolRepositoryEntry()
            {
                RewardId = Coins.ToString(),
                RewardTypeId = RewardTypes.Coin,
                RewardPoolId = string.Empty,
                Weight = 0
            });
        }

        // When nothing was gathered, the overlay is never shown.
        if (rewardList.Count == 0)
        {
            yield break;
        }

        Story.RewardOverlay.Visible = true;
        yield return Story.RewardOverlay.GainRewards(rewardList);
        Story.RewardOverlay.Visible = false;
    }
}
