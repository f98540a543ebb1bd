/*
 * Draws one card for the owning side a single time. OnEnable runs Trigger as soon as the item is
 * enabled, and OnTrigger performs the draw.
 */
using System.Collections;

public class Item_AceCard : ItemResource
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_ACECARD", 1);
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
        yield return Game.DrawCards(IsPlayer, 1);
    }
}
