/*
 * Adds three fever for the owner whenever that side gains fav points, as long as neither side has
 * won yet. OnEnable hooks CheckTrigger to the owner's own gain event.
 */
using System.Collections;

public class Item_Football : ItemResource
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_FOOTBALL", 3);
    }

    public override string[] GetKeywords()
    {
        return new string[] { "fever", "fever mult", "fav bar" };
    }

    protected override IEnumerator OnEnable()
    {
        if (IsPlayer)
        {
            Game.FavBar.PlayerGainedPoints += CheckTrigger;
        }
        else
        {
            Game.FavBar.OpponentGainedPoints += CheckTrigger;
        }
        yield break;
    }

    private IEnumerator CheckTrigger(int amount)
    {
        // Zero or negative amounts are ignored, so only real gains count. The win check then stops
        // the effect once the game is decided.
        if (amount <= 0)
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
        yield return Game.FeverBar.AddFever(3, IsPlayer ? FeverBar.FeverSource.Player : FeverBar.FeverSource.Opponent);
    }
}
