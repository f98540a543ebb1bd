/*
 * Adds one music note counter once, when the item is enabled. The counter goes into the owner's
 * own area rather than the global one, with that side as source.
 */
using System.Collections;

public class Item_Guitar : ItemResource
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_GENERIC_ADDATTHESTART", 1, "[icon=musicnote]");
    }

    public override string[] GetKeywords()
    {
        return System.Array.Empty<string>();
    }

    public override string GetSubLabel()
    {
        return MusicNoteCounter.GetCounterDescription(1);
    }

    protected override IEnumerator OnEnable()
    {
        // OnTrigger's enumerator is returned directly, so the enable coroutine runs the counter
        // addition without going through Trigger.
        return OnTrigger();
    }

    public override IEnumerator OnTrigger()
    {
        Counter.Area area = IsPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        Game.Source source = IsPlayer ? Game.Source.Player : Game.Source.Opponent;
        yield return Game.AddCounters<MusicNoteCounter>(new MusicNoteCounter(area), 1, source, true);
    }
}
