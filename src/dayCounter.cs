/*
 * A global counter that loses one at the end of every turn while its visual representation exists.
 * The turn-end handler is attached when the visual is created and detached when it is destroyed.
 */
using System.Collections;
using Godot;

public class DayCounter : CounterResource
{
    public DayCounter() : base(
        type: "Day",
        defaultArea: Counter.Area.Global
    )
    {
    }

    public override CounterResource CreateNew(Counter.Area area)
    {
        // An area other than global is only logged as an error, and a global DayCounter is still
        // returned.
        if (area != Counter.Area.Global)
        {
            GD.PrintErr($"Tried to create new {nameof(DayCounter)} to non-global ({area}) token area");
        }
        return new DayCounter();
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("COUNTER_DAY");
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { };
    }

    public override IEnumerator OnVisualRepresentationCreated()
    {
        // Hooking both events makes a full player-plus-opponent cycle take two off the count.
        Game.PlayerTurnEnded += OnTurnEnded;
        Game.OpponentTurnEnded += OnTurnEnded;
        yield break;
    }

    public override IEnumerator OnVisualRepresentationDestroyed()
    {
        Game.PlayerTurnEnded -= OnTurnEnded;
        Game.OpponentTurnEnded -= OnTurnEnded;
        yield break;
    }

    IEnumerator OnTurnEnded()
    {
        yield return AddQuantity(-1);
    }
}
