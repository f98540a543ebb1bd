/*
 * Adds five shield counters once, when the item is enabled, into the owner's own area with that
 * side as source. GetSubLabel describes one shield counter, and the keywords list "on lose fav".
 */
using System.Collections;

public class Item_KnightHelmet : ItemResource
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_GENERIC_ADDATTHESTART", 5, "[icon=shield]");
    }

    public override string GetSubLabel()
    {
        return Utu.Tr("COUNTER_SHIELD", 1);
    }

    public override string[] GetKeywords()
    {
        return new string[] { "on lose fav" };
    }

    protected override IEnumerator OnEnable()
    {
        // Returned directly, so the enable coroutine adds the shields without going through
        // Trigger.
        return OnTrigger();
    }

    public override IEnumerator OnTrigger()
    {
        Counter.Area area = IsPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        Game.Source source = IsPlayer ? Game.Source.Player : Game.Source.Opponent;
        yield return Game.AddCounters<ShieldCounter>(new ShieldCounter(area), 5, source, true);
    }
}
