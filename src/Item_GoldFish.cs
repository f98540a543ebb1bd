/*
 * Adds one fish counter to the global area at the start of each of the owner's turns, with that
 * side as source. OnEnable subscribes Trigger to the owner's turn-start event, and GetSubLabel
 * describes a single fish counter.
 */
using System.Collections;

public class Item_GoldFish : ItemResource
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_GENERIC_ADDSTARTOFYOURTURN", 1, "[icon=fish]");
    }

    public override string[] GetKeywords()
    {
        return System.Array.Empty<string>();
    }

    public override string GetSubLabel()
    {
        return FishCounter.GetCounterDescription(1);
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
        // The counter goes to the Global area; only the source depends on the owner.
        yield return Game.AddCounters<FishCounter>(new FishCounter(Counter.Area.Global), 1, source, true);
    }
}
