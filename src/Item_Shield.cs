/*
 * Adds one shield counter to the owner's own area at the start of each of that side's turns, with
 * that side as source. OnEnable subscribes Trigger to the owner's turn-start event, GetSubLabel
 * describes one shield, and the keywords list "on lose fav".
 */
using System.Collections;

public class Item_Shield : ItemResource
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_GENERIC_ADDSTARTOFYOURTURN", 1, "[icon=shield]");
    }

    public override string GetSubLabel()
    {
        return Utu.Tr("COUNTER_SHIELD", 1);
    }

    public override string[] GetKeywords()
    {
        return new string[] { "on lose fav" };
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
        Counter.Area area = IsPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        Game.Source source = IsPlayer ? Game.Source.Player : Game.Source.Opponent;
        yield return Game.AddCounters<ShieldCounter>(new ShieldCounter(area), 1, source, true);
    }
}
