/*
 * When the card is drawn, lets the owner remove up to a quantity-scaled number of counters from
 * any area. Each counter passed to the callback gives a set amount of fav.
 */
using Godot;
using System;
using System.Collections;

public class StickerEffect_Eagle : StickerEffectResource, IOnDrawResolvable
{
	private int RemoveHowManyCounters => Int32.Parse(Data.Parameters[0]);
	private int AddHowMuchFavPerRemovedCounter => Int32.Parse(Data.Parameters[1]);
	
	public override string GetDescription(int quantity) => Utu.Tr("STICKER_EAGLE", AddHowMuchFavPerRemovedCounter, RemoveHowManyCounters * quantity);
	
	public override string[] GetKeywords(int quantity) => new [] {"on draw", "convert", "counters" };

	public System.Collections.IEnumerator OnDraw_Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// Parameters 2 and 3 at quantity 2 allow up to 4 counters, for 3 fav each.
		yield return game.SelectCountersToRemove(isPlayer, Counter.AreaFlags.All, 0, RemoveHowManyCounters * quantity,
			(c) => game.AddFav(AddHowMuchFavPerRemovedCounter, isPlayer),
			Utu.Tr("GAME_REMOVEUPTOXTOKENS_TITLE", RemoveHowManyCounters * quantity));
	}
}
