/*
 * Fish counters drive the fish tank node: every increment or decrement adds or removes that many
 * fish, and focusing a card scatters the fish around it. At the end of each round, before the fav
 * battle, it adds global fish counters, two instead of one when any bug counter exists in any
 * area. The tank is looked up when the visual representation is created, and that lookup must
 * happen before the quantity or focus handlers can use it.
 */
using System.Collections;
using Godot;

public class FishCounter : CounterResource, IEndOfRoundResolvable
{
    /// <summary>
    /// Assigned only in OnVisualRepresentationCreated; the focus and quantity handlers depend on it
    /// being set.
    /// </summary>
    FishTank _fishTank;

    public FishCounter(Counter.Area area) : base("Fish", area)
    {
    }

    public override CounterResource CreateNew(Counter.Area area)
    {
        return new FishCounter(area);
    }

    public override string GetDescription(int quantity)
    {
        return GetCounterDescription(quantity);
    }

    public static string GetCounterDescription(int quantity = 1)
    {
        return Utu.Tr("COUNTER_FISH");
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { };
    }

    public override IEnumerator OnVisualRepresentationCreated()
    {
        _fishTank = (FishTank)Game.GetNode("%FishTank");
        Game.OnCardSetInFocus += OnCardSetInFocus;
        yield break;
    }

    private void OnCardSetInFocus(Card card)
    {
        // Proc fish animation at the card's center position with a proc radius of 60% its total diagonal size.
        _fishTank.ScatterFish(card.GlobalPosition - _fishTank.GlobalPosition + card.Size * card.Scale / 2, (card.Size * card.Scale).Length() * 0.6f);
    }

    public IEnumerator EndOfRoundResolve_BeforeFavBattle()
    {
        // Only the presence of bugs matters, so three bugs anywhere still yields two fish, not one
        // per bug.
        bool hasBugCounters = Game.GetCounterCountOfType<BugCounter>(Counter.AreaFlags.All) > 0;
        yield return Game.AddCounters<FishCounter>(new FishCounter(Counter.Area.Global), (hasBugCounters ? 2 : 1), Game.Source.GlobalEffect, true);
    }

    public IEnumerator EndOfRoundResolve_AfterFavBattle()
    {
        yield break;
    }

    public override IEnumerator OnQuantityIncrement(int quantity)
    {
        _fishTank.AddFish(quantity);
        yield break;
    }

    /// <summary>
    /// The tank is kept in step with the counter by passing the negated amount to the same AddFish
    /// call used for gains.
    /// </summary>
    public override IEnumerator OnQuantityDecrement(int quantity)
    {
        _fishTank.AddFish(-quantity);
        yield break;
    }
}
