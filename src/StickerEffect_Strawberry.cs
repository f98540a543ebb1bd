/*
 * On draw, the owner gains the first data parameter × quantity candy, and the description shows
 * the same total.
 */
using Godot;
using System.Collections;
using System.Collections.Generic;

public class StickerEffect_Strawberry : StickerEffectResource, IOnDrawResolvable
{
    /// <summary>
    /// Parsed on each read, so a value that is not an integer throws a FormatException.
    /// </summary>
    private int GainHowMuchCandy => int.Parse(Data.Parameters[0]);
    public override int CandyCost { get { return 0; } }
    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_GENERIC_ONDRAWGAIN", GainHowMuchCandy * quantity, "[icon=candy]");

    }
    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "on draw" };
    }

	public IEnumerator OnDraw_Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		yield return game.AddCandy(GainHowMuchCandy * quantity, isPlayer, true);
	}
}
