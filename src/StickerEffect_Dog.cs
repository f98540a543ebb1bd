/*
 * Lets the owner remove up to a quantity-scaled number of counters from every area. The callback,
 * which takes a counter, adds 2 fav for the resolving side.
 */
using Godot;
using System.Collections;

public class StickerEffect_Dog : StickerEffectResource, IResolvable
{
	private int RemoveHowManyCounters => int.Parse(Data.Parameters[0]);
	private int GainHowManyStarsPerTokenRemoved => 2;

	public override string GetDescription(int quantity) => Utu.Tr("STICKER_DOG", GainHowManyStarsPerTokenRemoved, RemoveHowManyCounters * quantity);
	
	public override string[] GetKeywords(int quantity) => new [] { "convert", "counters" };
		
	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, System.Int32 quantity, Card card)
	{
		// The title text uses the same limit that is passed after 0: a parameter of 3 at quantity
		// 2 allows up to 6.
		yield return game.SelectCountersToRemove(isPlayer, Counter.AreaFlags.All, 0,
			RemoveHowManyCounters * quantity,
			(c) => game.AddFav(GainHowManyStarsPerTokenRemoved, isPlayer),
			Utu.Tr("GAME_REMOVEUPTOXTOKENS_TITLE", RemoveHowManyCounters * quantity));
	}
}
