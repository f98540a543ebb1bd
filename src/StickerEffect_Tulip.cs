/*
 * Adds tulip counters equal to the sticker quantity to the resolving side's counter area. A global
 * tulip counter supplies the sub-description text, and the sub-label uses a leaf icon.
 */
using Godot;
using System.Collections;

public partial class StickerEffect_Tulip : StickerEffectResource, IResolvable
{
	public override string GetDescription(int quantity)
	{
        return Utu.Tr("STICKER_GENERIC_ADD", quantity, "[icon=tulip]");
    }

	public override string GetCardSubDescription(int quantity)
	{
		return new TulipCounter(Counter.Area.Global).GetDescription(1);
    }

	public override string[] GetKeywords(int quantity)
	{
		return new string[] { "bloom" };
	}

	public override string GetSubLabelType(int total)
	{
		return TextIcon.Leaf(30);
	}


	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// The side picks both the source and the counter area, so the tulips go to whoever
		// resolved the card.
		var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
		var area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;

        yield return game.AddCounters<TulipCounter>(new TulipCounter(area), quantity, source);
    }
}
