/*
 * Removes random leaf counters from all areas one at a time and pays favour for each, making later
 * uses of this same resource pay more. The per-leaf payout starts at 6, rises by IncreasePerUse
 * for each completed resolution counted in _usesThisBattle, and is capped by a maximum that grows
 * with quantity.
 */
using System.Collections;
using System.Linq;
using Godot;

public class StickerEffect_Snail : StickerEffectResource, IResolvable
{
	private int HowManyTimes => int.Parse(Data.Parameters[0]);
	private int IncreasePerUse => int.Parse(Data.Parameters[1]);
	private int HowManyStarsPerLeaf => 6;
	private int MaximumStarsPerLeaf => int.Parse(Data.Parameters[2]);
	/// <summary>
	/// Counts completed resolutions on this resource instance; this class only ever increments it.
	/// </summary>
	private int _usesThisBattle = 0;

	public override string GetDescription(int quantity)
	{
		return Utu.Tr("STICKER_SNAIL",
			1,
			GetStarsPerLeaf(quantity),
			HowManyTimes,
			IncreasePerUse,
			GetMaximumStarsPerLeaf(quantity));
	}

	private int GetStarsPerLeaf(int quantity)
	{
		// With 1 prior use, an increase of 2 and a maximum of 10 at quantity 1, the payout is
		// min(6 + 2, 10) = 8 stars per leaf.
		return Mathf.Min(HowManyStarsPerLeaf + (_usesThisBattle * IncreasePerUse), GetMaximumStarsPerLeaf(quantity));
	}

	private int GetMaximumStarsPerLeaf(int quantity)
	{
		// Each extra sticker raises the cap by 2.
		return MaximumStarsPerLeaf + (2 * (quantity - 1));
	}

	public override string[] GetKeywords(int quantity)
	{
		return new[] { KeywordLibrary.ConvertKeyword_Id };
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		var leafCounters = game.GetLeafCounters(Counter.AreaFlags.All).ToArray();
		var totalLeafCounters = leafCounters.Sum(l => l.Quantity);

		if (totalLeafCounters <= 0)
		{
			yield break;
		}

		var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;

		// Re-reads the counters on each call because every removal changes the totals, then picks
		// a counter weighted by its quantity using an inclusive 1..total index.
		CounterResource GetRandomLeafCounter()
		{
			var currentLeafCounters = game.GetLeafCounters(Counter.AreaFlags.All).ToArray();
			var totalCounters = currentLeafCounters.Sum(l => l.Quantity);
			var randomIdx = RunInfo.RNG.RandiRange(1, totalCounters);

			var runningCount = 0;
			foreach (var leaves in currentLeafCounters)
			{
				runningCount += leaves.Quantity;
				if (runningCount >= randomIdx)
				{
					return leaves;
				}
			}

			// This is reached only if the running sum never reaches the index; it falls back to
			// the first non-empty counter.
			GD.PrintErr("Failed to get random counter");
			return currentLeafCounters.FirstOrDefault(c => c.Quantity > 0);
		}

		// Iterations are capped by the leaf total taken before any removal, so it never tries to
		// remove more leaves than existed.
		for (int i = 0; i < Mathf.Min(totalLeafCounters, HowManyTimes); i++)
		{
			yield return game.AddCounters(GetRandomLeafCounter(), -1, source);
			yield return game.AddFav(GetStarsPerLeaf(quantity), isPlayer);
		}

		// Incremented after the loop, so every leaf in one resolution pays the same rate.
		_usesThisBattle++;
		card.UpdateAllLabels();
	}
}
