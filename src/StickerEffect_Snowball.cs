/*
 * Lowers fever, then adds snowflake counters. The fever reduction grows by half its base per extra
 * sticker, while snowflakes scale linearly.
 */
using System.Collections;

public class StickerEffect_Snowball : StickerEffectResource, IResolvable
{
	private int ReduceHowMuchFever => int.Parse(Data.Parameters[0]);
	private int AddHowManySnowFlakeTokens => int.Parse(Data.Parameters[1]);

	public override string GetDescription(int quantity)
	{
		return Utu.Tr("STICKER_DECREASE_FEVER_THEN_ADD",
			GetReduceHowMuchFever(quantity),
			quantity * AddHowManySnowFlakeTokens,
			"[icon=snowflake]");
	}

	public override string GetCardSubDescription(int quantity)
	{
		return new SnowflakeCounter().GetDescription(quantity);
	}

	private int GetReduceHowMuchFever(int quantity)
	{
		// Uses integer halving: base 6 at quantity 3 gives 6 + 3*2 = 12, and a base of 1 gives no
		// bonus for extra stickers.
		return ReduceHowMuchFever + (ReduceHowMuchFever / 2) * (quantity - 1);
	}

	public override string[] GetKeywords(int quantity)
	{
		return new[]
		{
			KeywordLibrary.FeverKeyword_Id,
			KeywordLibrary.FeverMultiplier_Id,
		};
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// Fever is reduced before the snowflakes are added.
		yield return game.FeverBar.AddFever(-GetReduceHowMuchFever(quantity),
			isPlayer ? FeverBar.FeverSource.Player : FeverBar.FeverSource.Opponent);

		var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
		// Snowflake counters are created with no area argument; 2 per sticker at quantity 3 adds
		// 6.
		yield return game.AddCounters(new SnowflakeCounter(), quantity * AddHowManySnowFlakeTokens, source);
	}
}
