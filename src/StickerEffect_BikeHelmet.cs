/*
 * Trades the owner's stars for shield tokens. Each star yields a fixed number of shields, and
 * extra copies raise only the number of stars that may be traded.
 */
using Godot;
using System.Collections.Generic;


public class StickerEffect_BikeHelmet : StickerEffectResource, IResolvable
{
    protected int HowManyShieldsPerStar => int.Parse(Data.Parameters[0]);
    protected int HowManyTimes => int.Parse(Data.Parameters[1]);

    public override string GetDescription(int quantity)
    {
        // The icons are passed as markup strings here, while other stickers use the TextIcon
        // helpers.
        return Utu.Tr("STICKER_GENERIC_CONVERT_EACH_UP_TO", "[icon=star]", GetHowManyShieldsPerStar(quantity), "[icon=shield]", GetHowManyTimes(quantity));
    }

    /// <summary>
    /// Quantity is ignored here, so the shields each star gives do not grow with more copies.
    /// </summary>
    private int GetHowManyShieldsPerStar(int quantity)
    {
        return HowManyShieldsPerStar;
    }
    private int GetHowManyTimes(int quantity)
    {
        // Each copy past the first allows one more trade: a base of 3 with two copies allows 4.
        return HowManyTimes + (quantity - 1);
    }

    public override string GetCardSubDescription(int quantity)
    {
        return new ShieldCounter(Counter.Area.Global).GetDescription(1);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "convert" };
    }

    public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var howManyStars = game.GetFav(isPlayer);
        // Capped by the stars held. With parameters 2 and 3, two copies and 3 stars held, 3 stars
        // are removed and 6 shields are given.
        var favToRemove = Mathf.Min(howManyStars, GetHowManyTimes(quantity));
        yield return game.AddFav(-favToRemove, isPlayer);
        var area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        var source = GetSource(isPlayer);

        yield return game.AddCounters(new ShieldCounter(area), favToRemove * GetHowManyShieldsPerStar(quantity), source);

    }
}
