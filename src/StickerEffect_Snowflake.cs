/*
 * Lets the resolving side remove up to a set number of counters from any area, then adds snowflake
 * counters. Both amounts rise by one per extra sticker.
 */
using System;
using System.Collections;

public class StickerEffect_Snowflake : StickerEffectResource, IResolvable
{
	private int RemoveHowManyTokens => int.Parse(Data.Parameters[0]);
	private int AddHowManySnowflakes => 2;

	public override string GetDescription(int quantity)
	{
		return Utu.Tr("STICKER_SNOWFLAKE", GetRemoveHowManyTokens(quantity), GetAddHowManySnowflakes(quantity));
	}

	private int GetAddHowManySnowflakes(int quantity)
	{
		// The base is 2 snowflakes, so quantity 3 adds 4.
		return AddHowManySnowflakes + (quantity - 1);
	}

	private int GetRemoveHowManyTokens(int quantity)
	{
		// Parameter 0 plus one per extra sticker: a value of 2 at quantity 3 allows up to 4
		// tokens.
		return RemoveHowManyTokens + (quantity - 1);
	}

	public override string GetCardSubDescription(int quantity)
	{
		return new SnowflakeCounter().GetDescription(1);
	}

	public override string[] GetKeywords(int quantity)
	{
		return Array.Empty<string>();
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// Remove up to the given number of tokens
		var removeHowManyTokens = GetRemoveHowManyTokens(quantity);
		// A minimum of 0 lets the chooser remove nothing, and the title shows the same maximum
		// that is passed as the limit.
		yield return game.SelectCountersToRemove(isPlayer, Counter.AreaFlags.All, 0, removeHowManyTokens, null,
			Utu.Tr("GAME_REMOVEUPTOXTOKENS_TITLE", removeHowManyTokens));

		// Then add snowflakes
		var source = GetSource(isPlayer);
		yield return game.AddCounters(new SnowflakeCounter(), GetAddHowManySnowflakes(quantity), source);
	}
}
