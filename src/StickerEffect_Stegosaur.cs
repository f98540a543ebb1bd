/*
 * Adds stegosaur counters to the global area, numbering the rounds per sticker times quantity, and
 * uses the counter's static description as the sub-text.
 */
using System.Collections;

public class StickerEffect_Stegosaur : StickerEffectResource, IResolvable
{
	protected int StopForHowManyRounds => int.Parse(Data.Parameters[0]);

	public override string GetDescription(int quantity)
	{
		return Utu.Tr("STICKER_STEGOSAUR", StopForHowManyRounds * quantity);
	}

	public override string GetCardSubDescription(int quantity)
	{
		return StegosaurCounter.GetCounterDescription();
	}

	public override string[] GetKeywords(int quantity)
	{
		return new[] { KeywordLibrary.FavBarKeyword_Id };
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
		// The counters go to the global area whichever side resolves, and the source records that
		// side. With 2 rounds and quantity 2, four counters are added.
		yield return game.AddCounters(new StegosaurCounter(Counter.Area.Global), StopForHowManyRounds *
			quantity, source);
	}
}
