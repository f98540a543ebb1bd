/*
 * Adds one bug counter to the global area at the start of each of the owner's turns. OnEnable
 * subscribes Trigger to the turn-start event of the owner's side only, and OnTrigger adds the
 * counter with that side as source.
 */
using System.Collections;

public class Item_BugContainer : ItemResource
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_BUGCONTAINER", 1);
    }

    public override string[] GetKeywords()
    {
        return System.Array.Empty<string>();
    }

    public override string GetSubLabel()
    {
        return BugCounter.GetCounterDescription(1, true);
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
        Game.Source source = IsPlayer ? Game.Source.Player : Game.Source.Opponent;
        yield return Game.AddCounters<BugCounter>(new BugCounter(Counter.Area.Global), 1, source, true);
    }
}
