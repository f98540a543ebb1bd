/*
 * Shows a reward screen through the first child of the scene root. The step keeps running until
 * the screen's callback sets the local flag.
 */
using System.Collections;
using Godot;

public class StorySelection_GainRewardSelection : StorySelection
{
    /// <summary>
    /// Parameters 0 to 3 set the reward pool, the minimum and maximum quantity, and the coins for
    /// the screen.
    /// </summary>
    string RewardPool => Entry.Parameters[0];
    int MinQuantity => int.Parse(Entry.Parameters[1]);
    int MaxQuantity => int.Parse(Entry.Parameters[2]);
    int Coins => int.Parse(Entry.Parameters[3]);
    int Quaranteed => int.Parse(Entry.Parameters[4]);

    public override IEnumerator Run()
    {
        var parent = Story.GetTree().Root.GetChild<StartScene>(0);
        var advance = false;

        
        yield return parent.RunRewardScreen(RewardPool, MinQuantity, MaxQuantity, Coins,
            () =>
            {
                advance = true;
            }, true);

        // The yield on the screen routine is not enough by itself, so the step also polls every
        // frame until the callback has run.
        while (advance == false)
            yield return null;
    }
}
