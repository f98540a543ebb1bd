/*
 * Global counter that trades its stacks for extra counters of other kinds. While its node exists
 * it registers an interceptor with Game.InterceptAddCounters. On each positive add of a
 * non-CowboyHat counter, it raises the adjusted count by stacks times the first data parameter and
 * spends all its stacks.
 */
using System.Collections;
using System.Collections.Generic;
using static Game;

public class CowboyHatCounter : CounterResource
{
    /// <summary>
    /// Parsed from the first data parameter on every access.
    /// </summary>
    int GainHowManyTokensPerHat => int.Parse(Data.Parameters[0]);
    public CowboyHatCounter() : base("CowboyHat", Counter.Area.Global){}

    public override CounterResource CreateNew(Counter.Area area)
    {
        if(area != Counter.Area.Global) Godot.GD.PrintErr("Tried to create new CowboyHatCounter to Global token area");
        return new CowboyHatCounter();
    }

    public override string GetDescription(int quantity)
    {
        // With a parameter of 2 and one hat, the product is 2, so the plural text gets 2. A
        // product of 1 or less uses the singular text.
        if(GainHowManyTokensPerHat * quantity > 1)
            return Utu.Tr("COUNTER_COWBOYHAT_PLURAL", GainHowManyTokensPerHat * quantity);
        else
            return Utu.Tr("COUNTER_COWBOYHAT");
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "counters" };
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

    (IEnumerator, InterceptAddCountersResult) Intercept(CounterResource counter, int amount, Source source)
    {
        // The result starts at the requested amount, and the bonus lands in it only while the
        // returned coroutine runs.
        InterceptAddCountersResult result = new InterceptAddCountersResult() { AdjustedCountersCount = amount };
        return (ProcessIntercept(counter, amount, source, result), result);
    }

    IEnumerator ProcessIntercept(CounterResource counter, int amount, Source source, InterceptAddCountersResult result)
    {
        // Removals, zero adds and adds of other cowboy hats pass through unchanged.
        if (amount <= 0) yield break;
        if (counter is CowboyHatCounter) yield break;
        
        // With 3 hats and a parameter of 2, adding 5 counters becomes 11, and the hats drop to 0.
        int tokens = Quantity;
        int increaseBy = tokens * GainHowManyTokensPerHat;
        result.AdjustedCountersCount += increaseBy;
        yield return AddQuantity(-tokens);
    }
}
