/*
 * Converts global snowflakes into favour when enough are present. Extra stickers both lower the
 * snowflake cost and raise the reward.
 */
using System.Collections;
using Godot;

public class StickerEffect_Snowman : StickerEffectResource, IResolvable
{
	public int RequireHowManySnowflakes => int.Parse(Data.Parameters[0]);
	public int GainHowMuchFav => int.Parse(Data.Parameters[1]);

	public override string GetDescription(int quantity)
	{
		return Utu.Tr("STICKER_GENERIC_CONVERT", GetRequireHowManySnowflakes(quantity), "[icon=snowflake]",
			GetGainHowMuchFav(quantity), "[icon=star]");
	}

	private int GetGainHowMuchFav(int quantity)
	{
		// Adds 4 favour per extra sticker: base 10 at quantity 3 gives 18.
		return GainHowMuchFav + (4 * (quantity - 1));
	}

	private int GetRequireHowManySnowflakes(int quantity)
	{
		// The cost drops by one per extra sticker but never below 1: base 3 at quantity 5 gives
		// max(1, -1) = 1.
		return Mathf.Max(1, RequireHowManySnowflakes - (quantity - 1));
	}

	public override string[] GetKeywords(int quantity)
	{
		return new[] { KeywordLibrary.ConvertKeyword_Id };
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		var requireHowManySnowflakes = GetRequireHowManySnowflakes(quantity);
		var playerCounters = game.GetCounterCountOfType<SnowflakeCounter>(Counter.AreaFlags.Global);
		// If there are fewer snowflakes than the cost, nothing is spent and no favour is given.
		// The count comes from the global area only.
		if (playerCounters < requireHowManySnowflakes)
		{
			yield break;
		}

		var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
		yield return game.AddCounters(new SnowflakeCounter(), -requireHowManySnowflakes, source);

		yield return game.AddFav(GetGainHowMuchFav(quantity), isPlayer);
	}
}
