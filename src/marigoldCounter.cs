/*
 * Marigold counters appear as flowers in their area and bloom into fav at the start of the owning
 * side's turn. OnTurnStarted, called by the base class, sets the bloom flag and removes every
 * marigold through a negative AddCounters. OnQuantityDecrement then checks the flag: once set, the
 * removed marigolds give the owner a parameter-defined number of stars as fav while the bloom
 * animation plays; without it, the flowers are simply removed.
 */
using System;
using System.Collections;
using Godot;

public class MarigoldCounter : TurnStartedCounterBase
{
    /// <summary>
    /// Set on the first turn start and never cleared, so every later decrement of this instance
    /// blooms rather than being a plain removal.
    /// </summary>
    bool _hasBloomed;
    int GiveHowManyStars => Int32.Parse(Data.Parameters[0]);

    public MarigoldCounter(Counter.Area area) : base("Marigold", area)
    {
    }

    public override CounterResource CreateNew(Counter.Area area)
    {
        return new MarigoldCounter(area);
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("COUNTER_MARIGOLD", new object[] { GiveHowManyStars * quantity });
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "bloom" };
    }

    protected override IEnumerator OnTurnStarted()
    {
        _hasBloomed = true;
        // Marigolds are removed on behalf of the side that owns this area.
        Game.Source source = Area == Counter.Area.Player ? Game.Source.Player : Game.Source.Opponent;
        yield return Game.AddCounters<MarigoldCounter>(new MarigoldCounter(Area), -Quantity, source, true);
    }

    public override IEnumerator OnQuantityDecrement(int quantity)
    {
        if (_hasBloomed)
            yield return Bloom(quantity);
        else
            yield return Game.RemoveFlower(Id, Area, Quantity, Counter.FlowerRemoveType.Removed);
    }

    IEnumerator Bloom(int quantity)
    {
        // Example: a parameter of 2 with 3 marigolds removed gives 6 fav to the owner.
        int amount = GiveHowManyStars * quantity;
        if (Area == Counter.Area.Global)
        {
            GD.PrintErr("Rose quantity decremented in global area is not implemented.");
            yield break;
        }

        // The bloom animation and the fav gain are both started and then awaited together through
        // WaitAll.
        IEnumerator animateRemove = Game.RemoveFlower(Id, Area, Quantity, Counter.FlowerRemoveType.Bloom);
        if (Area == Counter.Area.Player)
        {
            yield return CoroutineRunner.WaitAll(animateRemove, Game.AddFav(amount, true, false, false));
        }
        else
        {
            yield return CoroutineRunner.WaitAll(animateRemove, Game.AddFav(amount, false, false, false));
        }
    }

    public override IEnumerator OnQuantityIncrement(int quantity)
    {
        yield return Game.AddFlower(Id, Area, quantity);
    }
}
