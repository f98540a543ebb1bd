/*
 * While shown, spider webs intercept every positive addition of bug counters, whoever causes it,
 * and convert the bugs into candy. Intercept returns a result preset to the full amount, together
 * with a coroutine that, when run, lowers that amount by the number of bugs caught, spends one web
 * per bug, and gives the web's owner one candy per bug.
 */
using System.Collections;
using Godot;

public class SpiderWebCounter : CounterResource
{
    public SpiderWebCounter(Counter.Area area) : base("SpiderWeb", area)
    {
    }

    public override CounterResource CreateNew(Counter.Area area)
    {
        return new SpiderWebCounter(area);
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("COUNTER_SPIDERWEB", new object[] { quantity });
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "convert" };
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
        // The result is handed back before anything is caught; the reduction happens only when the
        // paired coroutine runs.
        return (ProcessIntercept(counter, amount, source, result), result);
    }

    IEnumerator ProcessIntercept(CounterResource counter, int amount, Game.Source source, Game.InterceptAddCountersResult result)
    {
        // We don't care about non-gain or 0-gain cases.
        if (amount <= 0) yield break;

        // We only care about Bugs
        if (!(counter is BugCounter)) yield break;

        int currentQuantity = Quantity;
        // Example: 5 bugs arriving against 2 webs catches 2, so 3 bugs still arrive, both webs are
        // used up and the owner gains 2 candy.
        int quantityIntercepted = Mathf.Min(amount, currentQuantity);

        bool isPlayer = Area == Counter.Area.Player;
        bool isOpponent = Area == Counter.Area.Opponent;
        // A global web catches nothing: the adjusted count stays at the full amount and no webs
        // are spent.
        if (isPlayer || isOpponent)
        {
            // Replace Bug with Sprinkles
            result.AdjustedCountersCount -= quantityIntercepted;
            yield return AddQuantity(-quantityIntercepted);

            yield return Game.AddCandy(quantityIntercepted, isPlayer, true);
        }
    }
}
