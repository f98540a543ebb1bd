/*
 * For each bug counter in the global area, rolls a percentage chance. Each success adds one global
 * fish and one star for the resolving side.
 */
using Godot;
using System.Collections;

public partial class StickerEffect_Worm : StickerEffectResource, IResolvable
{
    protected int Percentage0100 => int.Parse(Data.Parameters[0]);

	public override string GetDescription(int quantity)
	{
        // The displayed chance is capped at 100. The roll below needs no cap, since any value of
        // 100 or more always succeeds.
        return Utu.Tr("STICKER_WORM", Mathf.Min(100, quantity * Percentage0100));
    }

	public override string[] GetKeywords(int quantity)
	{
		return new string[] { "lure" };
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		var tempoBugs = game.GetCounterCountOfType<BugCounter>(Counter.AreaFlags.Global);
		int successes = 0;
		for (int i = 0; i < tempoBugs; i++)
		{
			// RandiRange is inclusive from 1 to 100, so at 30% the rolls 1 through 30 succeed.
			// With no bugs, nothing is added.
			if (RunInfo.RNG.RandiRange(1, 100) <= quantity * Percentage0100) successes++;
		}
		var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
        yield return game.AddCounters<FishCounter>(new FishCounter(Counter.Area.Global), successes, source);
		yield return game.AddFav(successes, isPlayer);
    }
}
