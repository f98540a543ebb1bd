/*
 * Shield counters intercept fav bar point changes and cancel up to their quantity, spending one
 * shield for each point cancelled. The interceptor is registered on the fav bar only while the
 * visual representation exists.
 */
using System.Collections;
using Godot;

public class ShieldCounter : CounterResource
{
    public ShieldCounter(Counter.Area area) : base("Shield", area)
    {
    }

    public override CounterResource CreateNew(Counter.Area area)
    {
        return new ShieldCounter(area);
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("COUNTER_SHIELD", new object[] { quantity });
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "on lose fav" };
    }

    public override IEnumerator OnVisualRepresentationCreated()
    {
        Game.FavBar.InterceptPointGains += OnInterceptPointGains;
        yield break;
    }

    public override IEnumerator OnVisualRepresentationDestroyed()
    {
        Game.FavBar.InterceptPointGains -= OnInterceptPointGains;
        yield break;
    }

    (IEnumerator, FavBar.InterceptResult) OnInterceptPointGains(int points, bool isPlayer)
    {
        var result = new FavBar.InterceptResult()
        {
            AdjustedPoints = points
        };
        // AdjustedPoints starts at the full amount and drops only once the returned coroutine is
        // stepped, because the reduction happens inside it.
        return (ProcessIntercept(points, isPlayer, result), result);
    }

    IEnumerator ProcessIntercept(int points, bool isPlayer, FavBar.InterceptResult result)
    {
        // A global shield covers both sides; a player or opponent shield covers only changes to
        // its own side.
        if (Area == Counter.Area.Global || (Area == Counter.Area.Player && isPlayer) || (Area == Counter.Area.Opponent && !isPlayer))
        {
            // Example: 5 points against 3 shields cancels 3, so 2 points get through and no
            // shields remain; 2 points against 3 shields cancels both and leaves one shield.
            int removedCounters = Mathf.Min(points, Quantity);
            result.AdjustedPoints -= removedCounters;
            yield return AddQuantity(-removedCounters);
        }
    }
}
