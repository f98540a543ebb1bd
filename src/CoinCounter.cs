/*
 * Coin counter, defaulting to the Global area, that adds its coins to the run's treasure at
 * victory.
 */
using System.Collections;

public class CoinCounter : CounterResource, IVictoryResolvable
{
	public CoinCounter(Counter.Area area = Counter.Area.Global) : base("Coin", area)
	{
	}

	public override CounterResource CreateNew(Counter.Area area)
	{
		return new CoinCounter(area);
	}

	public override string GetDescription(int quantity)
	{
		return GetCounterDescription(quantity);
	}

	public static string GetCounterDescription(int quantity)
	{
		return Utu.Tr("COUNTER_COIN", 1);
	}
	
	public override string[] GetKeywords(int quantity)
	{
		return System.Array.Empty<string>();
	}
		
	public IEnumerator VictoryResolvable()
	{
		// Counts CoinCounter entries in the Global and Player areas only, so opponent-side coins
		// add nothing to RunInfo.TreasureCoins.
		int count = Game.GetCounterCountOfType<CoinCounter>(Counter.AreaFlags.Global | Counter.AreaFlags.Player);
		RunInfo.TreasureCoins += count;
		yield break;
	}
}
