/*
 * Supplies ForEveryXFeverDecreasedItem with a step of 2 through EveryXFeverDecreased and a reward
 * of one fav point for the owner in OnTrigger. The description text reads the same step value.
 */
using System.Collections;

public class Item_Bicycle : ForEveryXFeverDecreasedItem
{
    protected override int EveryXFeverDecreased
    {
        get
        {
            return 2;
        }
    }

    public override string GetDescription()
    {
        return Utu.Tr("ITEM_GENERIC_GAINFOREVERYXFEVERDECREASED", 1, "[icon=star]", EveryXFeverDecreased);
    }

    public override string[] GetKeywords()
    {
        return new string[] { "fever", "fever mult" };
    }

    public override IEnumerator OnTrigger()
    {
        yield return Game.AddFav(1, IsPlayer);
    }
}
