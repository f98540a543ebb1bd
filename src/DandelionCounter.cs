/*
 * Counter for one area that grows by one stack each turn start, mirrors every added stack as a
 * flower through Game and blooms at four stacks. On bloom it removes the flower, subtracts four
 * stacks and gives twelve stars to the player or opponent. After the first bloom, the _hasBloomed
 * flag stops later decrements from removing flowers.
 */
using Godot;
using System.Collections;
using System.Collections.Generic;
using static Game;

public class DandelionCounter : TurnStartedCounterBase
{
    static int BloomThreshold => 4;
    static int StarsWhenBloom => 12;

    bool _hasBloomed;

    public DandelionCounter(Counter.Area area) : base("Dandelion", area) { }

    public override CounterResource CreateNew(Counter.Area area)
    {
        return new DandelionCounter(area);
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("COUNTER_DANDELION", BloomThreshold, StarsWhenBloom, quantity);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "grow", "bloom" };
    }

    public override string GetTypeLabel(int quantity)
    {
        if (quantity <= 1) return TextIcon.Leaf(30);
        return $"{quantity}{TextIcon.Leaf(30)}";
    }

    protected override IEnumerator OnTurnStarted()
    {
        // Any area other than Player is passed as the Opponent source.
        yield return Game.AddCounters<DandelionCounter>(new DandelionCounter(Area), 1, Area == Counter.Area.Player ? Source.Player : Source.Opponent);
    }

    public override IEnumerator OnQuantityIncrement(int quantity)
    {
        // Adds one flower per stack gained.
        yield return Game.AddFlower(Id, Area, quantity);

        if (Quantity < BloomThreshold)
            yield break;

        // Set before subtracting, because that subtraction reaches OnQuantityDecrement, which must
        // then skip its flower removal.
        _hasBloomed = true;

        IEnumerator removeCoroutine = Game.RemoveFlower(Id, Area, 0, Counter.FlowerRemoveType.Bloom);
        // With 5 stacks, 4 are removed and 1 stays, so any surplus carries over.
        IEnumerator subtractCoroutine = AddQuantity(-BloomThreshold);
        yield return CoroutineRunner.WaitAll(removeCoroutine, subtractCoroutine);

        // A Global dandelion blooms without awarding stars.
        if (Area == Counter.Area.Player)
            yield return Game.AddFav(StarsWhenBloom, true);
        else if (Area == Counter.Area.Opponent)
            yield return Game.AddFav(StarsWhenBloom, false);
    }

    public override IEnumerator OnQuantityDecrement(int quantity)
    {
        // Nothing in this class clears the flag, so after the first bloom no decrement removes a
        // flower.
        if (_hasBloomed)
            yield break;

        // Passes the remaining quantity left after the decrease.
        yield return Game.RemoveFlower(Id, Area, Quantity, Counter.FlowerRemoveType.Removed);
    }
}
