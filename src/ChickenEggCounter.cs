/// <summary>
/// Egg counter usable in any area; its description fills the shared convert-then-gain text with
/// egg, chicken and star icons, all at the same quantity, and it carries the convert keyword.
/// </summary>
public class ChickenEggCounter : CounterResource
{
	public ChickenEggCounter(Counter.Area area) : base("ChickenEgg", area)
	{
	}

	public override CounterResource CreateNew(Counter.Area area)
	{
		return new ChickenEggCounter(area);
	}

	public static string Description(int quantity = 1)
	{
		return Utu.Tr("COUNTER_GENERIC_CONVERTTHENGAIN", quantity, "[icon=chickenegg]", quantity, "[icon=chicken]", quantity, "[icon=star]");
	}
	
	public override string GetDescription(int quantity)
	{
		return Description(quantity);
	}

	public override string[] GetKeywords(int quantity)
	{
		return new []{"convert"};
	}
}
