/*
 * Takes away the parameter's coin amount, capped at the coins held, so 5 held and 8 lost leaves 0.
 */
using System;
using System.Collections;

public class StorySelection_LoseCoins : StorySelection
{
    int CoinsLost => int.Parse(Entry.Parameters[0]);

    public override IEnumerator Run()
    {
        RunInfo.Coins -= Math.Min(RunInfo.Coins, CoinsLost);
        yield break;
    }
}
