using Godot;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// When played, turns streak counters on the owner's side into card draws. Each streak gives one
/// card, up to two plus one per extra copy.
/// </summary>
public class StickerEffect_Synthesizer : StickerEffectResource, IResolvable
{
	protected int DrawHowManyCardsPerCombo => 1;
	protected int UpToHowManyTimes => 2;
	public override string GetDescription(int quantity)
	{
		return Utu.Tr("STICKER_GENERIC_CONVERT_EACH_UP_TO", 
			"[icon=streak]",
			GetDrawHowManyCardsPerCombo(quantity), 
			"[icon=card]",
			GetUpToHowManyTimes(quantity));
	}

    /// <summary>
    /// Quantity 1 allows 2 conversions, and quantity 3 allows 4.
    /// </summary>
    private int GetUpToHowManyTimes(int quantity)
    {
		return UpToHowManyTimes + (quantity - 1);
	}

	/// <summary>
	/// Quantity is ignored, so each streak always draws exactly one card.
	/// </summary>
	private int GetDrawHowManyCardsPerCombo(int quantity)
    {
		return DrawHowManyCardsPerCombo;
	}

	public override string[] GetKeywords(int quantity)
	{
		return new string[] { "convert" };
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// Streaks are counted from the owner's side.
		var areaFlags = isPlayer ? Counter.AreaFlags.Player : Counter.AreaFlags.Opponent;
		var streakCount = game.GetCounterCountOfType<StreakCounter>(areaFlags);
		var times = GetUpToHowManyTimes(quantity);

		// With 3 streaks and one copy, 2 are converted and 2 cards drawn. With no streaks,
		// AddCounters and DrawCards still run with 0.
		int comboConvertCount = Mathf.Min(times, streakCount);

		int drawCount = GetDrawHowManyCardsPerCombo(quantity) * comboConvertCount;
		var area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
		var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;

        // Streaks are removed from the owner's side, where they were counted.
        yield return game.AddCounters(new StreakCounter(area), -comboConvertCount, source, true);
		yield return game.DrawCards(isPlayer, drawCount);
    }
}
