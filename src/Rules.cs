/// <summary>
/// Tunable game rules with defaults: starting candy and hand size, candy gained per turn, fever
/// thresholds and steal-on-draw.
/// </summary>
public class Rules {

	public int StartCandy { get; set; } = 1;
	public int GainCandyEachTurn { get; set; } = 1;
	public int StartHandSize { get; set; } = 3;

	public int FeverRequirementForMultiplierIncrease { get; set; } = 15;
	public int MaxFever { get; set; } = 45;
	public bool StealTriggersOnDraw;
}
