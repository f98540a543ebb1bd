/*
 * Gives one candy to each side once, when the item is enabled. The player gets theirs first, then
 * the opponent, whichever side owns the item.
 */
using System.Collections;

public class Item_GingerbreadMold : ItemResource
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_GINGERBREADMOLD");
    }

    public override string[] GetKeywords()
    {
        return System.Array.Empty<string>();
    }

    protected override IEnumerator OnEnable()
    {
        yield return Trigger();
    }

    public override IEnumerator OnTrigger()
    {
        yield return Game.AddCandy(1, true, true);
        yield return Game.AddCandy(1, false, true);
    }
}
