/*
 * Defines a counter that, when its quantity goes down, awards favour to the player or the opponent
 * according to its area, and describes itself with translated text chosen by area and quantity.
 */
using Godot;
using System.Collections.Generic;

public class BaseBallCounter : CounterResource
{

	/// <summary>
	/// Read from the first data parameter on every access, so int.Parse throws if that text is not
	/// an integer.
	/// </summary>
	int GiveHowManyStars => int.Parse(Data.Parameters[0]);
    public BaseBallCounter(Counter.Area area) : base("BaseBall", area)
    {
	}

	public override CounterResource CreateNew(Counter.Area area)
	{
		return new BaseBallCounter(area);
	}

	/// <summary>
	/// A quantity of 1 or less, including zero, uses the singular key; only quantities above 1 also
	/// pass the count.
	/// </summary>
	public override string GetDescription(int quantity)
	{
		if (Area == Counter.Area.Global)
		{
			if (quantity > 1) return Utu.Tr("COUNTER_BASEBALL_MULTIPLE", GiveHowManyStars, quantity);
			return Utu.Tr("COUNTER_BASEBALL", GiveHowManyStars);
		}
		else if (Area == Counter.Area.Player)
		{
			if (quantity > 1) return Utu.Tr("COUNTER_BASEBALL_PLAYER_MULTIPLE", GiveHowManyStars, quantity);
			return Utu.Tr("COUNTER_BASEBALL_PLAYER", GiveHowManyStars);
		}
		else
		{
			if (quantity > 1) return Utu.Tr("COUNTER_BASEBALL_OPPONENT_MULTIPLE", GiveHowManyStars, quantity);
			return Utu.Tr("COUNTER_BASEBALL_OPPONENT", GiveHowManyStars);
		}
	}

	public override string[] GetKeywords(int quantity)
	{
		return new[] { "on remove" };
	}

	public override System.Collections.IEnumerator OnQuantityDecrement(int quantity)
	{
		// For example, a parameter of "2" and a decrement of 3 give 6 favour.
		int amount = GiveHowManyStars * quantity;
		// Global counters grant nothing when removed; only player or opponent areas award
		// favour.
		if (Area == Counter.Area.Global)
		{
			yield break;
		}
		else if (Area == Counter.Area.Player)
		{
			yield return Game.AddFav(amount, true);
		}
		else
		{
			// Any area other than Global or Player counts as the opponent and passes false.
			yield return Game.AddFav(amount, false);
		}
	}
}
