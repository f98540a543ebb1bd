/*
 * Sorts the owner's draw pile by cost, cheapest first, once when the item is enabled: PlayerDraw
 * for the player's item, NPCDraw for the opponent's. It mirrors Item_Crayon, which sorts highest
 * first.
 */
using System.Collections;

public class Item_Markers : ItemResource, IActivateItemEarly
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_MARKERS");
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
        if (IsPlayer)
        {
            Game.PlayerDraw.SortCardsByCostAscending();
        }
        else
        {
            Game.NPCDraw.SortCardsByCostAscending();
        }
        yield break;
    }
}
