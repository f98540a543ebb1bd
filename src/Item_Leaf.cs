/*
 * Adds one rose counter once, when the item is enabled, to the owner's own area with that side as
 * source. GetSubLabel and GetSubLabelType build a global-area rose counter only for its text, and
 * OnEnable returns Trigger, which leads to OnTrigger.
 */
using System.Collections;

public class Item_Leaf : ItemResource
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_GENERIC_ADDATTHESTART", 1, "[icon=rose]");
    }

    public override string[] GetKeywords()
    {
        return new string[] { "bloom", "prickly" };
    }

    public override string GetSubLabel()
    {
        return new RoseCounter(Counter.Area.Global).GetDescription(1);
    }

    public override string GetSubLabelType()
    {
        return new RoseCounter(Counter.Area.Global).GetTypeLabel(1);
    }

    protected override IEnumerator OnEnable()
    {
        return Trigger();
    }

    public override IEnumerator OnTrigger()
    {
        Counter.Area area = IsPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        Game.Source source = IsPlayer ? Game.Source.Player : Game.Source.Opponent;
        yield return Game.AddCounters<RoseCounter>(new RoseCounter(area), 1, source, true);
    }
}
