/*
 * At the start of each of the owner's turns, that side gets a selection for removing counters.
 * OnTrigger calls SelectCountersToRemove with all area flags, the bounds 0 and 1, and a title for
 * removing up to one.
 */
using System.Collections;

public class Item_RoboDog : ItemResource
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_ROBODOG");
    }

    public override string[] GetKeywords()
    {
        return new string[] { "counters" };
    }

    protected override IEnumerator OnEnable()
    {
        if (IsPlayer)
        {
            Game.PlayerTurnStarted += Trigger;
        }
        else
        {
            Game.OpponentTurnStarted += Trigger;
        }
        yield break;
    }

    public override IEnumerator OnTrigger()
    {
        yield return Game.SelectCountersToRemove(IsPlayer, Counter.AreaFlags.All, 0, 1, null, Utu.Tr("GAME_REMOVEUPTOXTOKENS_TITLE", 1), null);
    }
}
