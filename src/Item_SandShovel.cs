/*
 * Configures ForEveryDiscardXCardsItem with a step of 3 cards and a reward of one fav point for
 * the owner. The description reads the same step value.
 */
using System.Collections;

public class Item_SandShovel : ForEveryDiscardXCardsItem
{
    protected override int EveryXCardsDiscarded => 3;

    public override string GetDescription()
    {
        return Utu.Tr("ITEM_GENERIC_GAINFOREVERYXCARDSDISCARDED", 1, "[icon=star]", EveryXCardsDiscarded);
    }

    public override string[] GetKeywords()
    {
        return System.Array.Empty<string>();
    }

    public override IEnumerator OnTrigger()
    {
        yield return Game.AddFav(1, IsPlayer);
    }
}
