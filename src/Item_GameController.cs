/*
 * Lets the owner mulligan after the starting hands are drawn. OnEnable subscribes Trigger to that
 * single event for either side, and OnTrigger returns Game.Mulligan for the owner.
 */
using System.Collections;

public class Item_GameController : ItemResource
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_GAMECONTROLLER");
    }

    public override string[] GetKeywords()
    {
        return System.Array.Empty<string>();
    }

    protected override IEnumerator OnEnable()
    {
        Game.StartingHandsAreDrawn += Trigger;
        yield break;
    }

    public override IEnumerator OnTrigger()
    {
        return Game.Mulligan(IsPlayer);
    }
}
