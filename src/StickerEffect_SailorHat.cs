/*
 * Adds fish counters to the global area for each streak counter. Streaks are counted over the
 * global area plus the resolving side's own area.
 */
using Godot;
using System.Collections;
using System.Collections.Generic;

public partial class StickerEffect_SailorHat : StickerEffectResource, IResolvable
{
    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_GENERIC_GAIN_FOREACH_NOLIMIT", GainHowManyFishPerStreak(quantity), "[icon=fish]", "[icon=streak]");
    }

    private static int GainHowManyFishPerStreak(int quantity)
    {
        // A fixed base of 3 plus one per extra copy, not taken from Data: quantity 1 gives 3 and
        // quantity 3 gives 5.
        return 3 + (quantity - 1);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { };
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // The area flags are OR'd, so both areas are counted together; zero streaks add zero fish.
        int streaks = game.GetCounterCountOfType<StreakCounter>(isPlayer ? Counter.AreaFlags.Global | Counter.AreaFlags.Player : Counter.AreaFlags.Global | Counter.AreaFlags.Opponent);
        Game.Source source = GetSource(isPlayer);
        // e.g. 2 streaks with quantity 1 add 2 * 3 = 6 fish.
        yield return game.AddCounters<FishCounter>(new FishCounter(Counter.Area.Global), streaks * GainHowManyFishPerStreak(quantity), source, true);
    }
}
