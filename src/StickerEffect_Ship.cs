/*
 * Converts global fish counters into favour, up to a cap that grows at each end of turn.
 * IncrementCount is the shared state: the end-of-turn hook raises it, ConversionCount reads it,
 * and both the description and Resolve use that cap.
 */
using System;
using System.Collections;

public class StickerEffect_Ship : StickerEffectResource, IResolvable, IOnStickerEndTurnResolvable, IHoldable
{
	protected int HowManyTimes => int.Parse(Data.Parameters[0]);
	protected int HowManyStarsPerFish => int.Parse(Data.Parameters[1]);
	protected int HowManyTimesIncrementPerUse => int.Parse(Data.Parameters[2]);

	public override string GetDescription(int quantity)
	{
		// Plural report
		if (IncrementCount > 0)
		{
			return Utu.Tr("STICKER_SHIP_PLURAL", 1, HowManyStarsPerFish, ConversionCount,
				HowManyTimesIncrementPerUse * quantity);
		}

		// Singular report
		return Utu.Tr("STICKER_SHIP", 1, HowManyStarsPerFish, HowManyTimesIncrementPerUse * quantity);
	}

	public override string[] GetKeywords(int quantity)
	{
		return new[]
		{
			KeywordLibrary.ConvertKeyword_Id,
			KeywordLibrary.HoldThisRoundKeyword_Id,
		};
	}

	/// <summary>
	/// Cap on fish converted per resolution: with HowManyTimes 2, an increment of 1 and
	/// IncrementCount 3, up to 5 fish convert.
	/// </summary>
	private int ConversionCount => HowManyTimes + IncrementCount * HowManyTimesIncrementPerUse;
	public int IncrementCount { get; set; }

	public IEnumerator OnStickerEndTurnResolvable_Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// This grows by the sticker quantity, not by one, so two stacked stickers raise the cap
		// twice as fast. The labels are refreshed so the new cap shows.
		IncrementCount += quantity;
		card.UpdateAllLabels();
		yield break;
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		int existingFishCount = game.GetCounterCountOfType<FishCounter>(Counter.AreaFlags.Global);
		// With no fish on the board, nothing is removed or gained.
		if (existingFishCount == 0)
		{
			yield break;
		}

		// Only fish that exist are removed: 3 fish against a cap of 5 converts 3, and favour is
		// paid per fish actually removed.
		int fishToConvert = Math.Min(existingFishCount, ConversionCount);

		var source = GetSource(isPlayer);
		yield return game.AddCounters(new FishCounter(Counter.Area.Global), -fishToConvert, source);
		yield return game.AddFav(fishToConvert * HowManyStarsPerFish, isPlayer);
	}
}
