/*
 * Makes sure the resolving side has at least one dandelion counter, then grants fav equal to that
 * side's dandelion count, once per stacked sticker. Resolve just returns Grant's coroutine. The
 * description and keywords change with quantity: one sticker, two (repeat once), or more.
 */
using Godot;

public class StickerEffect_Dandelion : StickerEffectResource, IResolvable
{
	private int GainHowManyStarsPerToken => 1;

	public override string GetDescription(int quantity)
	{
		if (quantity <= 1)
		{
			return Utu.Tr("STICKER_DANDELION", GainHowManyStarsPerToken);
		}
		else if (quantity == 2)
		{
			return Utu.Tr("STICKER_DANDELION_REPEAT_ONCE", GainHowManyStarsPerToken);
		}
		else
		{
			return Utu.Tr("STICKER_DANDELION_REPEAT", GainHowManyStarsPerToken, quantity);
		}
	}

	public override string GetCardSubDescription(int quantity)
	{

		return new DandelionCounter(Counter.Area.Global).GetDescription();
	}

	public override string GetSubLabelType(int total)
	{
		return TextIcon.Leaf(30);
	}

	public override string[] GetKeywords(int quantity)
	{
		if (quantity <= 1)
		{
			return new string[] { "plant", "grow", "bloom" };
		}
		else
		{
			return new string[] { "plant", "grow", "bloom", "repeat" };
		}
	}

	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		return Grant(game, isPlayer, quantity);
	}
	public System.Collections.IEnumerator Grant(Game game, bool isPlayer, int quantity)
	{
		Counter.Area area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
		Counter.AreaFlags flags = isPlayer ? Counter.AreaFlags.Player : Counter.AreaFlags.Opponent;

		// Only the resolving side's area is counted.
		var dandelionCount = game.GetCounterCountOfType<DandelionCounter>(flags);

		// A counter is added only when there are none, so the count afterwards is at least 1.
		if (dandelionCount <= 0)
		{
			var source = GetSource(isPlayer);

			yield return game.AddCounters<DandelionCounter>(
				new DandelionCounter(
					area),
				1,
				source, true);
		}

		// The count is taken again so a newly added counter is included.
		dandelionCount = game.GetCounterCountOfType<DandelionCounter>(flags);

		for (int i = 0; i < quantity; i++)
		{
			// The count is fixed before the loop: 3 counters with quantity 2 give two grants of 3
			// fav.
			yield return game.AddFav(dandelionCount * GainHowManyStarsPerToken, isPlayer);
		}
	}
}
