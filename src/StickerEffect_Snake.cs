/*
 * Adds snake counters to the resolving side's own area, one per sticker, with a negated text for
 * the same count.
 */
using System.Collections;

public class StickerEffect_Snake : StickerEffectResource, IResolvable, INegatable
{
	public override string GetDescription(int quantity)
	{
		return Utu.Tr("STICKER_SNAKE", quantity);
	}

	public string GetNegatedDescription(int quantity)
	{
		return Utu.Tr("STICKER_GENERIC_ADD_NEGATIVE", quantity, TextIcon.Snake());
	}

	public override string[] GetKeywords(int quantity)
	{
		return new[] { KeywordLibrary.ConvertKeyword_Id };
	}

	public override string GetCardSubDescription(int quantity)
	{
		return new SnakeCounter(Counter.Area.Global).GetDescription(1);
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		var counterArea = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
		var source = GetSource(isPlayer);
		// The count is the raw quantity with no data parameter, so two stickers add two snakes.
		yield return game.AddCounters(new SnakeCounter(counterArea), quantity, source);
	}
}
