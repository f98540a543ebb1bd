using System;
using System.Collections;
using Godot;

public class MushroomCounter : CounterResource
{
    /// <summary>
    /// Both limits are parsed from data parameters on each read; index 0 is the cap and index 1 the
    /// candy reward.
    /// </summary>
    int MushroomMaxLimit => Int32.Parse(Data.Parameters[0]);
    int GiveHowMuchCandy => Int32.Parse(Data.Parameters[1]);

    public MushroomCounter(Counter.Area area) : base("Mushroom", area)
    {
    }

    public override CounterResource CreateNew(Counter.Area area)
    {
        return new MushroomCounter(area);
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("COUNTER_MUSHROOM", new object[] { MushroomMaxLimit, GiveHowMuchCandy });
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "counters", "bloom" };
    }

    public override IEnumerator OnVisualRepresentationCreated()
    {
        Game.InterceptAddCounters += Intercept;
        yield break;
    }

    public override IEnumerator OnVisualRepresentationDestroyed()
    {
        Game.InterceptAddCounters -= Intercept;
        yield break;
    }

    (IEnumerator, Game.InterceptAddCountersResult) Intercept(CounterResource counter, int amount, Game.Source source)
    {
        var result = new Game.InterceptAddCountersResult
        {
            AdjustedCountersCount = amount
        };
        return (ProcessIntercept(counter, amount, source, result), result);
    }

    IEnumerator ProcessIntercept(CounterResource counter, int amount, Game.Source source, Game.InterceptAddCountersResult result)
    {
        // We don't care about non-gain or 0-gain cases.
        if (amount <= 0) yield break;

        // We do not give mushroom counters to mushrooms.
        if (counter is MushroomCounter) yield break;

        // Global additions are also irrelevant ones
        if (source == Game.Source.GlobalEffect) yield break;

        bool isPlayer = Area == Counter.Area.Player;
        // We don't care if it's not the opposing's effects being counter-fed.
        if ((source == Game.Source.Player) == isPlayer) yield break;

        // Even if N counters get added, if we're near overflow, we cut them off from exceeding.
        int currentQuantity = Quantity;
        // Example: limit 5, 3 mushrooms present, 4 incoming tokens: 2 are absorbed and the other 2
        // still reach their target. At or above the limit nothing is absorbed.
        int amountToAdd = Mathf.Clamp(amount, 0, MushroomMaxLimit - currentQuantity);

        // Remove the relevant number of counters to replenish by adding mushrooms.
        result.AdjustedCountersCount -= amountToAdd;

        // Then, add mushrooms (proc effect).
        yield return Game.AddCounters<MushroomCounter>(new MushroomCounter(Area), amountToAdd, isPlayer ? Game.Source.Player : Game.Source.Opponent, true);
    }

    public override IEnumerator OnQuantityIncrement(int quantity)
    {
        // At the limit all mushrooms go at once, and both sides receive the same candy reward.
        if (Quantity < MushroomMaxLimit) yield break;

        // Mushrooms all bloom.
        yield return AddQuantity(-Quantity);

        // Give candies.
        yield return Game.AddCandy(GiveHowMuchCandy, true, true);
        yield return Game.AddCandy(GiveHowMuchCandy, false, true);
    }
}
