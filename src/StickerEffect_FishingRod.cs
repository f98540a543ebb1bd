/*
 * Tries to catch each global fish counter with a chance that rises with quantity. Caught fish are
 * removed, turned into star animations, and paid out as one fav each once the stars settle.
 */
using System.Collections;
using Godot;
using System;

public class StickerEffect_FishingRod : StickerEffectResource, IResolvable
{
	private int Chance0100 => Int32.Parse(Data.Parameters[0]);

	public override string GetDescription(int quantity) => Utu.Tr("STICKER_FISHINGROD", GetChance0100(quantity));
	public override string[] GetKeywords(int quantity) => new [] { "catch fish"};

	private int GetChance0100(int quantity)
	{
		// Each copy halves the remaining miss chance: quantity 1 gives 50, 2 gives 75, 3 gives
		// 87.5 rounded to 88, and 0 gives 0.
		float chancePerTry = 0;
		for (var i = 0; i < quantity; i++) {
			chancePerTry += (1 - chancePerTry) / 2;
		}

		return Godot.Mathf.RoundToInt(chancePerTry * 100);
	}
	
	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, System.Int32 quantity, Card card)
	{
		var numFish = game.GetCounterCountOfType<FishCounter>(Counter.AreaFlags.Global);
		if (numFish <= 0)
			yield break;
		
		var successCount = 0;
		// Each fish rolls on its own: 4 fish at 75 catch 3 on average.
		for (int i = 0; i < numFish; i++) {
			if (RunInfo.RNG.RandiRange(1, 100) <= GetChance0100(quantity)) {
				successCount++;
			}
		}
		
		if (successCount <= 0)
			yield break;

		// The fish nodes are fetched before the counters are removed. Stars start from the last
		// nodes in the list.
		var allFish = game.GetFish();
		
		var source = GetSource(isPlayer);
		yield return game.AddCounters<FishCounter>(new FishCounter(Counter.Area.Global), -successCount, source: source);
		// Min keeps the loop within the fish nodes when there are more successes than nodes.
		var fishToConstellate = Godot.Mathf.Min(allFish.Count, successCount);
		for (int i = 0; i < fishToConstellate; i++) {
			var area = allFish[allFish.Count - 1 - i].GetNode("Area2D");
			game.CreateStarAndAnimate(((Node2D)area).GlobalPosition, card.StarAnimationRoot);
		}
		
		while (game.BugsToStarsCurveAnimator.IsAnimating())
			yield return null;

		// Runs after the star curve animation ends. The catch animation and the fav gain run
		// together, and the flag is set for more than three catches.
		yield return CoroutineRunner.WaitAll(
			card.PlayCatch(successCount > 3, successCount),
			game.AddFav(successCount, isPlayer));
	}
}
