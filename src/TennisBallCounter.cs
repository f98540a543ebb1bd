/*
 * Counter that awards stars, when its quantity drops, to the side whose area it sits in. The
 * description picks a text key by area, with a plural form for quantities above one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Godot;
using static Counter;

/// <summary>
/// Tennis Ball: When removed, get 1 star.
/// </summary>
public class TennisBallCounter : CounterResource
{
    private int GiveHowManyStars => int.Parse(Data.Parameters[0]);

    public TennisBallCounter(Area area) : base("TennisBall", area)
    {
    }


    public override CounterResource CreateNew(Area area)
    {
        return new TennisBallCounter(area);
    }

    public override string GetDescription(int quantity)
    {
        if (Area == Area.Global)
        {
            // A quantity of 1 or less uses the singular text; above 1, the multiple text also
            // shows the count.
            return quantity > 1 ? Utu.Tr("COUNTER_TENNISBALL_MULTIPLE", GiveHowManyStars, quantity) : Utu.Tr("COUNTER_TENNISBALL", GiveHowManyStars);

        }
        else if (Area == Area.Player)
        {
            return quantity > 1 ? Utu.Tr("COUNTER_TENNISBALL_PLAYER_MULTIPLE", GiveHowManyStars, quantity) : Utu.Tr("COUNTER_TENNISBALL_PLAYER", GiveHowManyStars);
        }
        else
        {
            return quantity > 1 ? Utu.Tr("COUNTER_TENNISBALL_OPPONENT_MULTIPLE", GiveHowManyStars, quantity) : Utu.Tr("COUNTER_TENNISBALL_OPPONENT", GiveHowManyStars);
        }

    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] { "on remove" };
    }

    public override IEnumerator OnQuantityDecrement(int quantity)
    {
        // Stars scale with the amount removed: 1 star per ball with 3 removed gives 3.
        int star = GiveHowManyStars * quantity;

        if (Area == Area.Global)
        {
            // A Global tennis ball has no owning side to receive stars, so decrementing it throws.
            throw new NotImplementedException();
        }

        else if (Area == Area.Player)
        {
            yield return Game.AddFav(star, true, false);
        }

        else
        {
            yield return Game.AddFav(star, false, false);
        }
    }
}
