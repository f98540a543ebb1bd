/*
 * Draws one card for the owner each time the other side gains fav points, unless a side has
 * already won. OnEnable hooks CheckTrigger to the opposite side's gain event; the gained amount
 * itself is never checked.
 */
using System.Collections;

public class Item_MagicalWand : ItemResource
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_MAGICALWAND", 1);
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
        yield return Game.DrawCards(IsPlayer, 1);
    }
}
