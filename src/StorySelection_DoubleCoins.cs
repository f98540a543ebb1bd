/*
 * Shows the reward overlay and grants the player's current coin count as a coin reward.
 */
using Godot;
using System.Collections;
using System.Collections.Generic;

public partial class StorySelection_DoubleCoins : StorySelection
{
    public override IEnumerator Run()
    {
        Story.RewardOverlay.Visible = true;
        yield return Story.RewardOverlay.GainRewards(RunInfo.Coins.ToString(), RewardTypes.Coin, Sticker.Effect.None, true);
        Story.RewardOverlay.Visible = false;
    }
}
