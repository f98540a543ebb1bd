/*
 * Flower counter that blooms at the start of its owner's turn. The turn-start hook marks it
 * bloomed and removes all of its own counters. The decrement path then either blooms, giving stars
 * with a bloom removal visual, or, if the tulips are removed before that, only removes the flower
 * visual. Increments add matching flower visuals.
 */
using System.Collections;
using Godot;
using static Counter;

/// <summary>
/// Tulip: Bloom at the beginning of your next turn. Get 3 stars per tulip.
/// </summary>
public class TulipCounter : TurnStartedCounterBase
{
    /// <summary>
    /// Per-instance flag. Once set at turn start, it is never cleared.
    /// </summary>
    private bool _hasBloomed;

    private int GiveHowManyStars => int.Parse(Data.Parameters[0]);

    public TulipCounter(Area area) : base("Tulip", area)
    {
    }


    public override CounterResource CreateNew(Area area)
    {
        return new TulipCounter(area);
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("COUNTER_TULIP", GiveHowManyStars * quantity, quantity);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] { "bloom" };
    }

    public override string GetTypeLabel(int quantity)
    {
        // Plain leaf icon for one tulip; above that, the count is prefixed, so 3 shows as "3"
        // followed by the leaf.
        return quantity <= 1 ? TextIcon.Leaf(30) : $"{quantity}{TextIcon.Leaf(30)}";
    }

    protected override IEnumerator OnTurnStarted()
    {
        // Set before the removal, so a decrement reached during that removal takes the bloom path.
        _hasBloomed = true;
        var source = Area == Area.Player ? Game.Source.Player : Game.Source.Opponent;
        // A negative amount equal to the full Quantity clears every tulip in this area at once.
        yield return Game.AddCounters(new TulipCounter(Area), -Quantity, source, true);
    }

    public override IEnumerator OnQuantityDecrement(int quantity)
    {
        if (_hasBloomed)
        {
            yield return Bloom(quantity);
        }
        else
        {
            // Removed before blooming: no stars are given, only the flower visual is removed.
            yield return Game.RemoveFlower(Id, Area, Quantity, FlowerRemoveType.Removed);
        }
    }

    private IEnumerator Bloom(int quantity)
    {
        // For example, 3 stars per tulip with 2 removed gives 6.
        var star = GiveHowManyStars * quantity;

        if (Area == Area.Global)
        {
            // Global tulips have no owning side, so only an error is printed and nothing is
            // removed or awarded.
            GD.PrintErr("Rose quantity decremented in global area is not implemented.");
            yield break;
        }

        var remove = Game.RemoveFlower(Id, Area, Quantity, FlowerRemoveType.Bloom);

        if (Area == Area.Player)
        {
            // The visual removal and the star gain run in parallel, and the coroutine waits for
            // both.
            yield return CoroutineRunner.WaitAll(remove, Game.AddFav(star, true, false));
        }
        else
        {
            yield return CoroutineRunner.WaitAll(remove, Game.AddFav(star, false, false));
        }
    }

    public override IEnumerator OnQuantityIncrement(int quantity)
    {
        // Adds flower visuals for only the incremented amount, not the full Quantity.
        yield return Game.AddFlower(Id, Area, quantity);
    }
}
