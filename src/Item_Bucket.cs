/*
 * Adds two bug counters and then two fish counters to the global area once, when the item is
 * enabled, with the owner as source. GetSubLabel builds a two-line label describing both counter
 * types.
 */
using System.Collections;

public class Item_Bucket : ItemResource
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_GENERIC_ADD2ATTHESTART", 2, "[icon=bug]", 2, "[icon=fish]");
    }

    public override string[] GetKeywords()
    {
        return System.Array.Empty<string>();
    }

    public override string GetSubLabel()
    {
        // Each line is an icon prefix followed by that counter's own description for one counter;
        // the embedded newline puts fish above bug.
        return $"{Utu.Tr("COUNTER_MULTIPLE_ICON_PREFIX", TextIcon.Fish(30))}{new FishCounter(Counter.Area.Global).GetDescription(1)} \n{Utu.Tr("COUNTER_MULTIPLE_ICON_PREFIX", TextIcon.Bug(30))}{new BugCounter(Counter.Area.Global).GetDescription(1)}";
    }

    protected override IEnumerator OnEnable()
    {
        // OnTrigger's enumerator is returned directly, so the enable coroutine adds the counters
        // without going through Trigger.
        return OnTrigger();
    }

    public override IEnumerator OnTrigger()
    {
        Game.Source source = IsPlayer ? Game.Source.Player : Game.Source.Opponent;
        yield return Game.AddCounters<BugCounter>(new BugCounter(Counter.Area.Global), 2, source, true);
        yield return Game.AddCounters<FishCounter>(new FishCounter(Counter.Area.Global), 2, source, true);
    }
}
