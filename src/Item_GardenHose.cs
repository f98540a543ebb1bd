/*
 * Lowers the owner's fever by three whenever that side loses fav points, unless a side has already
 * won. OnEnable hooks CheckTrigger to the owner's lost-points event, and OnTrigger passes the
 * negated DecreaseHowMuchFever to AddFever.
 */
using System.Collections;

public class Item_GardenHose : ItemResource
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_GARDENHOSE", DecreaseHowMuchFever);
    }

    public override string[] GetKeywords()
    {
        return new string[] { "fever", "fever mult", "fav bar" };
    }

    int DecreaseHowMuchFever => 3;

    protected override IEnumerator OnEnable()
    {
        if (IsPlayer)
        {
            Game.FavBar.PlayerLostPoints += CheckTrigger;
        }
        else
        {
            Game.FavBar.OpponentLostPoints += CheckTrigger;
        }
        yield break;
    }

    private IEnumerator CheckTrigger(int amount)
    {
        // Losses arrive here as negative amounts, so zero or positive values are skipped; for
        // example, -4 goes on and 0 stops.
        if (amount >= 0)
        {
            yield break;
        }
        if (Game.FavBar.HasPlayerWon() || Game.FavBar.HasOpponentWon())
        {
            yield break;
        }
        yield return Trigger();
    }

    public override IEnumerator OnTrigger()
    {
        yield return Game.FeverBar.AddFever(-DecreaseHowMuchFever, IsPlayer ? FeverBar.FeverSource.Player : FeverBar.FeverSource.Opponent);
    }
}
