/*
 * Converts global fish counters into snowflake counters for the resolving side's source. The fish
 * are removed first, and then snowflakes are added at a per-fish rate that grows by one for each
 * extra sticker. The sub-description comes from a snowflake counter with an amount of 1.
 */
using System.Collections;
using System.Linq;
using Godot;

public class StickerEffect_Penguin : StickerEffectResource,
    IResolvable
{
    public int GainHowManySnowflakesPerFish => int.Parse(Data.Parameters[0]);
    public int FishMaxLimit => int.Parse(Data.Parameters[1]);
    public override string GetDescription(int quantity)
    {
        // Each extra sticker adds one snowflake per fish.
        return Utu.Tr("STICKER_GENERIC_CONVERT_EACH_UP_TO",
            "[icon=fish]", GainHowManySnowflakesPerFish + quantity - 1,
            "[icon=snowflake]", FishMaxLimit
        );
    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] { "convert" };
    }

    public override string GetCardSubDescription(int quantity)
    {
        var counter = new SnowflakeCounter();
        return counter.GetDescription(1);
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // Converts at most FishMaxLimit of the global fish; with no fish, no snowflakes are added.
        var fishToRemove = Mathf.Min(FishMaxLimit,
            game.GetCounterCountOfType<FishCounter>(Counter.AreaFlags.Global));
        // For example, with a limit of 5, 3 fish present, a rate of 2 and quantity 2, 3 fish are
        // taken and 3 × 3 = 9 snowflakes are added.
        var snowflakesToAdd =
            fishToRemove * (GainHowManySnowflakesPerFish + quantity - 1);
        var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
        // A negative amount removes the counters from the global area.
        yield return game.AddCounters<FishCounter>(
            new FishCounter(Counter.Area.Global), -fishToRemove,
            source, true);
        // The snowflake counter is built with no area argument, unlike the fish counter.
        yield return game.AddCounters<SnowflakeCounter>(
            new SnowflakeCounter(), snowflakesToAdd,
            source, true);
    }
}
