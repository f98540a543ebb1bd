/*
 * Raises fever by parameter 0 times quantity, credited to the resolving side's fever source, and
 * overrides the candy cost to zero.
 */
using System.Collections;

public class StickerEffect_SpaceRocket : StickerEffectResource, IResolvable
{
	protected int GainHowMuchFever => int.Parse(Data.Parameters[0]);
	public override int CandyCost => 0;

	public override string GetDescription(int quantity)
	{
		return Utu.Tr("STICKER_PLANET", GainHowMuchFever * quantity);
	}

	public override string[] GetKeywords(int quantity)
	{
		return new[] { KeywordLibrary.FeverKeyword_Id, KeywordLibrary.FeverMultiplier_Id };
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// A positive amount raises fever: 3 per sticker at quantity 2 adds 6.
		yield return game.FeverBar.AddFever(GainHowMuchFever * quantity,
			isPlayer ? FeverBar.FeverSource.Player : FeverBar.FeverSource.Opponent);
	}
}
