/*
 * Gives favour to whichever side is behind on the favour bar, regardless of who played the
 * sticker, and does nothing when the bar is even.
 */
using System.Collections;

public class StickerEffect_ShootingStar : StickerEffectResource, IResolvable
{
	protected int GiveHowManyStars => int.Parse(Data.Parameters[0]);
	
	public override string GetDescription(int quantity)
	{
		return Utu.Tr("STICKER_SHOOTINGSTAR", GetGiveHowManyStars(quantity));
	}

	public override string[] GetKeywords(int quantity)
	{
		return new[] { KeywordLibrary.OpponentLeadingKeyword_Id, KeywordLibrary.FavBarKeyword_Id };
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		if (game.FavBar.IsEven())
		{
			yield break;
		}

		// If the opponent leads, the player gets the favour; otherwise the opponent does.
		yield return game.AddFav(GetGiveHowManyStars(quantity),
									 isPlayer: game.FavBar.IsOpponentInLead());
	}

	private int GetGiveHowManyStars(int quantity)
	{
		// Each extra sticker adds half the base, rounded down by integer division: base 5 at
		// quantity 3 gives 5 + 2*2 = 9.
		return GiveHowManyStars + (GiveHowManyStars / 2) * (quantity - 1);
	}
}
