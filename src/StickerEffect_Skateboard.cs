/*
 * Lowers fever in proportion to the other side's favour total, scaled by quantity.
 */
using System.Collections;

public class StickerEffect_Skateboard : StickerEffectResource, IResolvable
{
	protected int DecreaseFeverAmount => int.Parse(Data.Parameters[0]);

	public override string GetDescription(int quantity)
	{
		return Utu.Tr("STICKER_SKATEBOARD", DecreaseFeverAmount * quantity);
	}

	public override string[] GetKeywords(int quantity)
	{
		return new[] { KeywordLibrary.FeverKeyword_Id };
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// GetFav(!isPlayer) reads the opposing side's favour; with 4 favour, an amount of 2 and
		// quantity 1, fever drops by 8.
		var totalFav = game.GetFav(!isPlayer);
		var source = isPlayer ? FeverBar.FeverSource.Player : FeverBar.FeverSource.Opponent;
		yield return game.FeverBar.AddFever(-totalFav * DecreaseFeverAmount * quantity, source);
	}
}
