/*
 * At the end of each turn, poison drains fav from its owner and then wears off by one. The drain
 * is quantity times the first data parameter, capped at the owner's current fav. When the owner
 * has no fav, only the decay happens.
 */
using System;
using System.Collections;
using Godot;

public class PoisonCounter : CounterResource, IEndOfTurnResolvable
{
    int RemoveHowManyStars => Int32.Parse(Data.Parameters[0]);

    public PoisonCounter(Counter.Area area) : base("Poison", area)
    {
    }

    public override CounterResource CreateNew(Counter.Area area)
    {
        return new PoisonCounter(area);
    }

    public override string GetDescription(int quantity)
    {
        if (Area == Counter.Area.Global)
        {
            return Utu.Tr("COUNTER_POISON_GLOBAL", new object[] { RemoveHowManyStars * quantity });
        }
        else if (Area == Counter.Area.Player)
        {
            return Utu.Tr("COUNTER_POISON_PLAYER", new object[] { RemoveHowManyStars * quantity });
        }
        else if (Area == Counter.Area.Opponent)
        {
            return Utu.Tr("COUNTER_POISON_OPPONENT", new object[] { RemoveHowManyStars * quantity });
        }

        throw new NotImplementedException();
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { };
    }

    public IEnumerator EndOfTurnResolve()
    {
        if (Area == Counter.Area.Global)
        {
            throw new NotImplementedException();
        }

        bool isPlayer = Area == Counter.Area.Player;

        int favNow = Game.GetFav(isPlayer, false);

        // With nothing to drain, the counter still decays so the poison does not last forever.
        if (favNow <= 0)
        {
            yield return AddQuantity(-1);
            yield break;
        }
        // Example: a parameter of 2, three poison and 5 fav give a drain of min(5, 6) = 5, after
        // which the poison drops to two.
        yield return Game.AddFav(-Mathf.Min(favNow, Quantity * RemoveHowManyStars), isPlayer, true, false);
        yield return AddQuantity(-1);
    }
}
