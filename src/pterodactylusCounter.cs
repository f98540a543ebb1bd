/*
 * At the start of a turn, the owning side is asked to choose counters to remove, up to quantity
 * times the first data parameter, from any area. Choosing none is allowed because the minimum is
 * zero.
 */
using System;
using System.Collections;
using Godot;

public class PterodactylusCounter : CounterResource, IStartOfTurnResolvable
{
    int DestroyHowManyCounters => Int32.Parse(Data.Parameters[0]);

    public PterodactylusCounter(Counter.Area area) : base("Pterodactylus", area)
    {
    }

    public override CounterResource CreateNew(Counter.Area area)
    {
        return new PterodactylusCounter(area);
    }

    public override string GetDescription(int quantity)
    {
        // Singular wording is used only when the total is exactly one; a parameter of 1 with 2
        // pterodactyls gives the plural text with 2.
        if (DestroyHowManyCounters * quantity == 1)
            return Utu.Tr("COUNTER_PTERODACTYLUS_GLOBAL", new object[] { DestroyHowManyCounters });

        return Utu.Tr("COUNTER_PTERODACTYLUS_GLOBAL_PLURAL", new object[] { DestroyHowManyCounters * quantity });
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { };
    }

    public IEnumerator StartOfTurnResolvable()
    {
        if (Area == Counter.Area.Global)
        {
            throw new NotImplementedException();
        }

        // The cap scales with quantity: a parameter of 2 with 3 pterodactyls lets the owner remove
        // up to 6 counters from the player, opponent or global areas.
        yield return Game.SelectCountersToRemove(
            isPlayer: Area == Counter.Area.Player,
            areaFlags: Counter.AreaFlags.All,
            min: 0,
            max: DestroyHowManyCounters * Quantity,
            onSelected: null,
            title: Utu.Tr("GAME_REMOVEUPTOXTOKENS_TITLE", new object[] { DestroyHowManyCounters * Quantity }),
            canRemoveCheck: null
        );
    }
}
