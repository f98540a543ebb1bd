/*
 * Sorts the owner's draw pile by cost, highest first, once when the item is enabled: PlayerDraw
 * for the player's item, NPCDraw for the opponent's. It carries IActivateItemEarly, like
 * Item_Markers, which sorts the other way.
 */
using System.Collections;

public class Item_Crayon : ItemResource, IActivateItemEarly
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_CRAYON");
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
            Game.PlayerDraw.SortCardsByCostDescending();
        }
        else
        {
            Game.NPCDraw.SortCardsByCostDescending();
        }
        yield break;
    }
}
