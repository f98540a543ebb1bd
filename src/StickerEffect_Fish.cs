/*
 * Adds fish counters to the global area, GainHowManyFish per copy, and uses a single fish
 * counter's description as sub-text.
 */
using Godot;

public class StickerEffect_Fish : StickerEffectResource, IResolvable
{
	protected int GainHowManyFish => int.Parse(Data.Parameters[0]);

	public override string GetDescription(int quantity) => Utu.Tr("STICKER_FISH", GainHowManyFish * quantity);
	public override string[] GetKeywords(int quantity) => new string[] { };
	public override string GetCardSubDescription(int quantity) => FishCounter.GetCounterDescription(1);

	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, System.Int32 quantity, Card card)
	{
		var source = GetSource(isPlayer);
		// A parameter of 3 at quantity 2 adds 6 fish.
		yield return game.AddCounters<FishCounter>(new FishCounter(Counter.Area.Global), GainHowManyFish * quantity, source: source);
	}
}
