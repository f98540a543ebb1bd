using Godot;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// On draw, the owner draws the first data parameter × quantity cards.
/// </summary>
public class StickerEffect_Taxi : StickerEffectResource, IOnDrawResolvable
{
    private int DrawCount => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_TAXI", quantity * DrawCount);
    }

    public override string[] GetKeywords(int quantity)
	{
		return new string[] { "on draw" };
	}

	public IEnumerator OnDraw_Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		yield return game.DrawCards(isPlayer, quantity * DrawCount);
	}
}
