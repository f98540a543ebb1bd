/*
 * Adds three fish counters to the shared global area once, when the item is enabled, with the
 * owning side as source. OnEnable returns OnTrigger's enumerator directly instead of calling
 * Trigger.
 */
using System.Collections;

public class Item_Aquarium : ItemResource
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_GENERIC_ADDATTHESTART", 3, "[icon=fish]");
    }

    public override string[] GetKeywords()
    {
        return System.Array.Empty<string>();
    }

    public override string GetSubLabel()
    {
        return FishCounter.GetCounterDescription(1);
    }

    protected override IEnumerator OnEnable()
    {
        return OnTrigger();
    }

    public override IEnumerator OnTrigger()
    {
        // Only the source depends on the owner; the counters go to the Global area whichever side
        // holds the item.
        Game.Source source = IsPlayer ? Game.Source.Player : Game.Source.Opponent;
        yield return Game.AddCounters<FishCounter>(new FishCounter(Counter.Area.Global), 3, source, true);
    }
}
