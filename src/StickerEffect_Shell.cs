/*
 * Adds shield counters to the resolving side's own counter area. The count is the per-sticker
 * value times quantity, and the negated text reuses that same number.
 */
using System.Collections;

public class StickerEffect_Shell : StickerEffectResource, IResolvable, INegatable
{
	/// <summary>
	/// Parameter 0 is parsed on every read and is the per-sticker shield count, so three stickers
	/// with a value of 2 add 6.
	/// </summary>
	private int HowManyShieldTokens => int.Parse(Data.Parameters[0]);
	
	public override string GetDescription(int quantity)
	{
		return Utu.Tr("STICKER_GENERIC_ADD", quantity * HowManyShieldTokens, TextIcon.Shield());
	}
	
	public string GetNegatedDescription(int quantity)
	{
		return Utu.Tr("STICKER_GENERIC_ADD_NEGATIVE", quantity * HowManyShieldTokens, TextIcon.Shield());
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
		var source = GetSource(isPlayer);
		yield return game.AddCounters(new ShieldCounter(counterArea), quantity * HowManyShieldTokens, source);
	}
}
