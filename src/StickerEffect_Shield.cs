/*
 * Adds shield counters to the resolving side's own area, with the per-sticker count times
 * quantity, and picks both the counter area and the game source from the same isPlayer flag.
 */
using System.Collections;

public class StickerEffect_Shield : StickerEffectResource, IResolvable
{
	private int HowManyShieldTokens => int.Parse(Data.Parameters[0]);
	
	public override string GetDescription(int quantity)
	{
		return Utu.Tr("STICKER_GENERIC_ADD", quantity * HowManyShieldTokens, "[icon=shield]");
	}

	public override string GetCardSubDescription(int quantity)
	{
		return new ShieldCounter(Counter.Area.Global).GetDescription(1);
	}

	public override string[] GetKeywords(int quantity)
	{
		return new[] { KeywordLibrary.LoseFavKeyword_Id };
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		var counterArea = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
		// The source follows isPlayer directly, so the counters are credited to the same side
		// whose area receives them.
		var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
		yield return game.AddCounters(new ShieldCounter(counterArea), quantity * HowManyShieldTokens, source);
	}
}
