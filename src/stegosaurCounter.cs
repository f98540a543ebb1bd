/*
 * The stegosaur places a stop on the fav bar equal to its quantity and keeps it in step. The stop
 * is set when the visual representation is created, updated after every increment or decrement,
 * and reset to zero, along with the field effect being hidden, when the visual is destroyed. After
 * each round's fav battle it loses one, so the stop shrinks by one per round.
 */
using System.Collections;

public class StegosaurCounter : CounterResource, IEndOfRoundResolvable
{
    public StegosaurCounter(Counter.Area area = Counter.Area.Global) : base("Stegosaur", area)
    {
    }

    public override CounterResource CreateNew(Counter.Area area)
    {
        return new StegosaurCounter(area);
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("COUNTER_STEGOSAUR", new object[] { quantity });
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "fav bar" };
    }

    public static string GetCounterDescription()
    {
        return Utu.Tr("COUNTER_STEGOSAUR");
    }

    public override IEnumerator OnVisualRepresentationCreated()
    {
        // The stop reads Quantity at the moment of the call, so 3 stegosaurs set it to 3.
        Game.FavBar.SetStop(Quantity);
        Game.SetSpecialFieldEffectVisibility(SpecialFieldEffectType.Stegosaurus, true);
        yield break;
    }

    public override IEnumerator OnVisualRepresentationDestroyed()
    {
        Game.FavBar.SetStop(0);
        Game.SetSpecialFieldEffectVisibility(SpecialFieldEffectType.Stegosaurus, false);
        yield break;
    }

    public override IEnumerator OnQuantityIncrement(int quantity)
    {
        Game.FavBar.SetStop(Quantity);
        yield break;
    }

    public override IEnumerator OnQuantityDecrement(int quantity)
    {
        Game.FavBar.SetStop(Quantity);
        yield break;
    }

    public IEnumerator EndOfRoundResolve_BeforeFavBattle()
    {
        yield break;
    }

    public IEnumerator EndOfRoundResolve_AfterFavBattle()
    {
        yield return AddQuantity(-1);
    }
}
