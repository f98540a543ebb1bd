/*
 * Adds water lily counters equal to quantity to the resolving side's area. A global water lily
 * counter gives the sub-description, and the sub-label shows a leaf icon.
 */
using Godot;
using System.Collections;

public partial class StickerEffect_WaterLily : StickerEffectResource, IResolvable
{
	public override string GetDescription(int quantity)
	{
        return Utu.Tr("STICKER_GENERIC_ADD", quantity, "[icon=waterlily]");
    }

	public override string GetCardSubDescription(int quantity)
	{
		return new WaterLilyCounter(Counter.Area.Global).GetDescription(1);
    }

	public override string[] GetKeywords(int quantity)
	{
		return new string[] { };
	}

	public override string GetSubLabelType(int total)
	{
		return TextIcon.Leaf(30);
	}


	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// The area and source both follow the side, so the lilies belong to whoever resolved the
		// card.
		var area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
		var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
        yield return game.AddCounters<WaterLilyCounter>(new WaterLilyCounter(area), quantity, source);
    }
}
