/*
 * Each time the card is drawn, the owner gains fav equal to the parameter times quantity. The
 * description reuses the race car text key.
 */
using Godot;
using System;
using System.Collections;

public class StickerEffect_FireEngine : StickerEffectResource, IOnDrawResolvable
{
	private int FavAmountOnDraw => Int32.Parse(Data.Parameters[0]);

	public override string GetDescription(int quantity) => Utu.Tr("STICKER_RACECAR", quantity * FavAmountOnDraw);

	public override string[] GetKeywords(int quantity) => new [] { "on draw" };

	public System.Collections.IEnumerator OnDraw_Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		yield return game.AddFav(quantity * FavAmountOnDraw, isPlayer);
	}
}
