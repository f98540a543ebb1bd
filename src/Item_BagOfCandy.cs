/*
 * Gives the owning side two candy once, as soon as the item is enabled. OnEnable yields Trigger,
 * which leads to OnTrigger's AddCandy call.
 */
using System.Collections;

public class Item_BagOfCandy : ItemResource
{
    private const int _candyCount = 3;

    public override string GetDescription()
    {
        return Utu.Tr("ITEM_BAGOFCANDY", 2);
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
        yield return Game.AddCandy(2, IsPlayer, true);
    }
}
