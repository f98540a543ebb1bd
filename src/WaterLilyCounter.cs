/*
 * Leaf counter that, at the start of its owner's turn, adds more bug and fish counters. It only
 * adds to counter types already present somewhere, so it cannot create the first bug or fish. New
 * counters always go to the Global area, while the owner's area only sets the source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Godot;
using static Counter;

public class WaterLilyCounter : TurnStartedCounterBase
{
    public WaterLilyCounter(Area area) : base("WaterLily", area)
    {
    }

    private int AddHowManyBugs => int.Parse(Data.Parameters[0]);
    private int AddHowManyFish => int.Parse(Data.Parameters[1]);

    public override CounterResource CreateNew(Area area)
    {
        return new WaterLilyCounter(area);
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("COUNTER_WATERLILY", AddHowManyBugs * quantity, AddHowManyFish* quantity, quantity);
    }

    public override string GetSubLabel(int quantity)
    {
        // Builds a two-line sub-label, one line explaining bugs and one explaining fish, each
        // prefixed with its icon.
        return $"{Utu.Tr("COUNTER_MULTIPLE_ICON_PREFIX", TextIcon.Bug())}{new BugCounter(Area.Global).GetDescription()} \n{Utu.Tr("COUNTER_MULTIPLE_ICON_PREFIX", TextIcon.Fish())}{new FishCounter(Area.Global).GetDescription()}";
    }

    public override string GetTypeLabel(int quantity)
    {
        // One lily shows just the leaf icon; two or more prefix the count, for example "2"
        // followed by the leaf.
        return quantity <= 1 ? TextIcon.Leaf(30) : $"{quantity}{TextIcon.Leaf(30)}";
    }

    public override string[] GetKeywords(int quantity)
    {
        return Array.Empty<string>();
    }

    protected override IEnumerator OnTurnStarted()
    {
        var isPlayer = Area == Area.Player;
        var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;

        // Counts bugs across all areas; with none, no bugs are added. Quantity 2 with 1 bug per
        // lily adds 2 to Global.
        if (Game.GetCounterCountOfType<BugCounter>(Counter.AreaFlags.All) > 0)
        {
            yield return Game.AddCounters(new BugCounter(Counter.Area.Global), AddHowManyBugs * Quantity, source, true);
        }

        // Fish follow the same rule on their own, whether or not bugs were just added.
        if (Game.GetCounterCountOfType<FishCounter>(Counter.AreaFlags.All) > 0)
        {
            yield return Game.AddCounters(new FishCounter(Counter.Area.Global), AddHowManyFish* Quantity, source, true);
        }

    }
}
