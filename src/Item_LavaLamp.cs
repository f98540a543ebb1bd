/*
 * Sets each side's fav cap once, when the item is enabled, to 110% of that side's current total
 * fav, truncated by the int cast.
 */
using System.Collections;

public class Item_LavaLamp : ItemResource
{
    public override string GetDescription()
    {
        return Utu.Tr("ITEM_LAVALAMP", 10);
    }

    public override string[] GetKeywords()
    {
        return new string[] { "fav bar" };
    }

    protected override IEnumerator OnEnable()
    {
        yield return Trigger();
    }

    public override IEnumerator OnTrigger()
    {
        // For example, a total of 25 gives 27.5, which the cast turns into a cap of 27.
        int favCap = (int)(Game.FavBar.PlayerTotalFav * 1.1f);
        Game.FavBar.SetFavCap(favCap, isPlayer: true);
        favCap = (int)(Game.FavBar.OpponentTotalFav * 1.1f);
        Game.FavBar.SetFavCap(favCap, isPlayer: false);
        yield break;
    }
}
