/*
 * Adds three bug counters to the global area once, when the item is enabled, with the owner as
 * source. OnEnable hands back OnTrigger's enumerator directly instead of calling Trigger.
 */
using System.Collections;

public class Item_BugJar : ItemResource
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_GENERIC_ADDATTHESTART", 3, "[icon=bug]");
    }

    public override string[] GetKeywords()
    {
        return System.Array.Empty<string>();
    }

    public override string GetSubLabel()
    {
        return BugCounter.GetCounterDescription(1, true);
    }

    protected override IEnumerator OnEnable()
    {
        return OnTrigger();
    }

    public override IEnumerator OnTrigger()
    {
        Game.Source source = IsPlayer ? Game.Source.Player : Game.Source.Opponent;
        // The counters are global; only the source reflects which side owns the item.
        yield return Game.AddCounters<BugCounter>(new BugCounter(Counter.Area.Global), 3, source, true);
    }
}
