/*
 * Adds ten fever once, when the item is enabled, with the owner's side as the fever source. The
 * same 10 appears in the description.
 */
using System.Collections;

public class Item_GameConsole : ItemResource
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_GAMECONSOLE", 10);
    }

    public override string[] GetKeywords()
    {
        return new string[]
        {
            "fever",
            "fever mult"
        };
    }

    protected override IEnumerator OnEnable()
    {
        yield return Trigger();
    }

    public override IEnumerator OnTrigger()
    {
        yield return Game.FeverBar.AddFever(10, IsPlayer ? FeverBar.FeverSource.Player : FeverBar.FeverSource.Opponent);
    }
}
