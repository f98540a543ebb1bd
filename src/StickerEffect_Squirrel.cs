/*
 * Draws cards for the resolving side, one more per extra sticker, with a negated text for the same
 * count.
 */
using System;
using System.Collections;

public class StickerEffect_Squirrel : StickerEffectResource, IResolvable, INegatable
{
	protected int DrawHowManyCards => int.Parse(Data.Parameters[0]);
	public override string GetDescription(int quantity)
	{
		return Utu.Tr("STICKER_HAMSTER", GetDrawHowManyCards(quantity));
	}

	private int GetDrawHowManyCards(int quantity)
	{
		// Parameter 0 plus one per extra sticker: a value of 2 at quantity 3 draws 4.
		return DrawHowManyCards + (quantity - 1);
	}

	public override string[] GetKeywords(int quantity)
	{
		return Array.Empty<string>();
	}

	public string GetNegatedDescription(int quantity)
	{
		return Utu.Tr("STICKER_HAMSTER_NEGATIVE", GetDrawHowManyCards(quantity));
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
	    yield return game.DrawCards(isPlayer, GetDrawHowManyCards(quantity));
	}
}
