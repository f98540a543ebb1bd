/*
 * A global counter whose description shows its remaining quantity and that drops by one at the end
 * of every player or opponent turn. The turn-end handler is hooked to both events when the visual
 * representation is created and unhooked when it is destroyed.
 */
using System.Collections;
using Godot;

public class NightCounter : CounterResource
{
    public NightCounter() : base(
        type: "Night",
        defaultArea: Counter.Area.Global
    )
    {
    }

    public override CounterResource CreateNew(Counter.Area area)
    {
        return new NightCounter();
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("COUNTER_NIGHT", new object[] { quantity });
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { };
    }

    public override IEnumerator OnVisualRepresentationCreated()
    {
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
