/*
 * Spends global snowflakes so the resolving side can remove counters and gain stars. It removes up
 * to a number of snowflakes, the first parameter plus one per extra sticker. It then opens a
 * selection to remove up to that many counters from any area, and finally adds stars at a fixed
 * rate per snowflake spent.
 */
using System.Collections;
using Godot;

public class StickerEffect_PolarBear :
    StickerEffectResource, IResolvable
{
    public int RemoveHowManyCounters => int.Parse(Data.Parameters[0]);
    /// <summary>
    /// Fixed at 3, and quantity does not change it.
    /// </summary>
    public int HowManyStarsPerCounterRemoved => 3;

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_POLARBEAR",
            GetHowManyStarsPerCounterRemoved(quantity),
            GetRemoveHowManyCounters(quantity)
        );
    }
    
    private int GetRemoveHowManyCounters(int quantity)
    {
        return RemoveHowManyCounters + (quantity - 1);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] { "convert" };
    }
    
    private int GetHowManyStarsPerCounterRemoved(int quantity)
    {
        return HowManyStarsPerCounterRemoved;
    }
    
    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // For example, a parameter of 2 at quantity 2 allows 3, but with only 2 snowflakes present
        // it spends 2. With no snowflakes, resolve stops.
        var maxRemovable = Mathf.Min(GetRemoveHowManyCounters(quantity),
            game.GetCounterCountOfType<SnowflakeCounter>(Counter.AreaFlags.Global));
        if (maxRemovable <= 0)
        {
            yield break;
        }

        var source = GetSource(isPlayer);
        yield return game.AddCounters<SnowflakeCounter>(
            new SnowflakeCounter(), -maxRemovable, source, true);

        var countersRemoved = 0;

        IEnumerator OnCounterRemoved(CounterResource counter)
        {
            countersRemoved++;
            yield break;
        }

        // The player may remove anywhere from zero up to maxRemovable counters across all areas.
        yield return game.SelectCountersToRemove(isPlayer, Counter.AreaFlags.All, 0,
            maxRemovable, OnCounterRemoved, Utu.Tr("GAME_REMOVEUPTOXTOKENS_TITLE", maxRemovable));

        // The award is maxRemovable × 3, so 2 snowflakes spent gives 6 stars.
        yield return game.AddFav(maxRemovable * GetHowManyStarsPerCounterRemoved(quantity), isPlayer);
    }
}
