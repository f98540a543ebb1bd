/*
 * Rose counters are flowers that either bloom or prick, depending on when they leave. At the start
 * of the owner's turn, OnTurnStarted from the base class marks the rose as bloomed and removes all
 * of them, and the resulting decrement pays the owner GiveHowManyStars fav per rose. Any decrement
 * before that counts as thorns: the roses are removed with the prickly animation, and the other
 * side loses RemoveHowManyStars fav per rose. Increments add matching flowers to the area.
 */
using System;
using System.Collections;
using Godot;

public class RoseCounter : TurnStartedCounterBase
{
    /// <summary>
    /// Set on turn start and never reset, so after the first turn start every decrement of this
    /// instance blooms.
    /// </summary>
    bool _hasBloomed;
    int GiveHowManyStars => Int32.Parse(Data.Parameters[0]);
    int RemoveHowManyStars => Int32.Parse(Data.Parameters[1]);

    public RoseCounter(Counter.Area area) : base("Rose", area)
    {
    }

    public override CounterResource CreateNew(Counter.Area area)
    {
        return new RoseCounter(area);
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("COUNTER_ROSE", new object[] { GiveHowManyStars * quantity, RemoveHowManyStars * quantity, quantity });
    }

    public override string GetTypeLabel(int quantity)
    {
        // One or fewer shows the bare leaf icon; larger counts put the number in front, so 3 gives
        // "3" followed by the leaf.
        if (quantity <= 1)
            return TextIcon.Leaf();

        return quantity + TextIcon.Leaf();
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "bloom", "prickly" };
    }

    protected override IEnumerator OnTurnStarted()
    {
        _hasBloomed = true;
        Game.Source source = Area == Counter.Area.Player ? Game.Source.Player : Game.Source.Opponent;
        yield return Game.AddCounters<RoseCounter>(new RoseCounter(Area), -Quantity, source, true);
    }

    /// <summary>
    /// The chosen coroutine is returned directly rather than yielded, so the caller iterates Bloom
    /// or Thorns as this decrement's own iterator.
    /// </summary>
    public override IEnumerator OnQuantityDecrement(int quantity)
    {
        if (_hasBloomed)
            return Bloom(quantity);
        else
            return Thorns(quantity);
    }

    IEnumerator Bloom(int quantity)
    {
        // Example: a parameter of 3 with 2 roses blooming gives the owner 6 fav.
        int amount = GiveHowManyStars * quantity;
        if (Area == Counter.Area.Global)
        {
            GD.PrintErr("Rose quantity decremented in global area is not implemented.");
            yield break;
        }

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

    IEnumerator Thorns(int quantity)
    {
        int amount = RemoveHowManyStars * quantity;
        if (Area == Counter.Area.Global)
        {
            GD.PrintErr("Rose quantity decremented in global area is not implemented.");
            yield break;
        }

        IEnumerator animateRemove = Game.RemoveFlower(Id, Area, Quantity, Counter.FlowerRemoveType.Prickly);
        if (Area == Counter.Area.Player)
        {
            // Thorns hit the other side: a player rose takes fav from the opponent and an opponent
            // rose takes it from the player, so a parameter of 2 with 3 roses costs 6 fav.
            yield return CoroutineRunner.WaitAll(animateRemove, Game.AddFav(-amount, false, false, false));
        }
        else
        {
            yield return CoroutineRunner.WaitAll(animateRemove, Game.AddFav(-amount, true, false, false));
        }
    }

    public override IEnumerator OnQuantityIncrement(int quantity)
    {
        yield return Game.AddFlower(Id, Area, quantity);
    }
}
