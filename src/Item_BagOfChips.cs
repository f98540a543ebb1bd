/*
 * Gives the owner one candy each time the other side gains fav points, as long as neither side has
 * won yet. OnEnable subscribes CheckTrigger to the opposite side's gain event, and CheckTrigger
 * filters before calling Trigger.
 */
using System.Collections;

public class Item_BagOfChips : ItemResource
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_GENERIC_GAINWHENYOULOSEFAV", 1, "[icon=candy]");
    }

    public override string[] GetKeywords()
    {
        return new string[] { "fav bar" };
    }

    protected override IEnumerator OnEnable()
    {
        if (IsPlayer)
        {
            Game.FavBar.OpponentGainedPoints += CheckTrigger;
        }
        else
        {
            Game.FavBar.PlayerGainedPoints += CheckTrigger;
        }
        yield break;
    }

    private IEnumerator CheckTrigger(int amount)
    {
        if (Game.FavBar.HasPlayerWon() || Game.FavBar.HasOpponentWon())
        {
            yield break;
        }
        yield return Trigger();
    }

    public override IEnumerator OnTrigger()
    {
        yield return Game.AddCandy(1, IsPlayer, true);
    }
}
