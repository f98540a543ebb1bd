/// <summary>
/// Chicken counter usable in any area, described with the shared convert-then-gain text filled with
/// chicken, hen and star icons, each at the same quantity, and tagged with the convert keyword.
/// </summary>
public class ChickenCounter : CounterResource
{
	public ChickenCounter(Counter.Area area) : base("Chicken", area)
	{
	}

	public override CounterResource CreateNew(Counter.Area area)
	{
		return new ChickenCounter(area);
	}

	public static string Description(int quantity)
	{
		return Utu.Tr("COUNTER_GENERIC_CONVERTTHENGAIN", quantity, "[icon=chicken]", quantity, "[icon=hen]", quantity, "[icon=star]");
	}
	
	public override string[] GetKeywords(int quantity)
	{
		return new []{"convert"};
	}

	public override string GetDescription(int quantity)
	{
		return Description(quantity);
	}
}
