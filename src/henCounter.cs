/*
 * A text-only counter with no behaviour of its own: its description is the translated hen text
 * with the quantity supplied twice. It is exposed statically so callers can build it without an
 * instance.
 */
using Godot;

public class HenCounter : CounterResource
{
    public HenCounter(Counter.Area area) : base("Hen", area)
    {
    }

    public override CounterResource CreateNew(Counter.Area area)
    {
        return new HenCounter(area);
    }

    public static string Description(int quantity)
    {
        return Utu.Tr("COUNTER_HEN", new object[] { quantity, quantity });
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { };
    }

    public override string GetDescription(int quantity)
    {
        return Description(quantity);
    }
}
