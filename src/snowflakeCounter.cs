/*
 * A global counter with no behaviour of its own. It supplies a fixed translated description and no
 * keywords, and it creates a global snowflake whatever area is requested.
 */
using Godot;

public class SnowflakeCounter : CounterResource
{
    public SnowflakeCounter() : base(
        type: "Snowflake",
        defaultArea: Counter.Area.Global
    )
    {
    }

    public override CounterResource CreateNew(Counter.Area area)
    {
        return new SnowflakeCounter();
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("COUNTER_SNOWFLAKE");
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { };
    }
}
