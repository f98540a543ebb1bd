/*
 * Adds stars scaled by how many visible stickers come after this one in priority order, then rolls
 * a percentage chance to stop the rest of the card's resolution. Each extra copy adds one star per
 * following sticker and lowers the stop chance by ten points.
 */
using Godot;
using System.Collections;
using System.Linq;

public partial class StickerEffect_Troll : StickerEffectResource, IResolvable
{
    protected int GainHowManyStars => int.Parse(Data.Parameters[0]);
    protected int ChanceToStop => int.Parse(Data.Parameters[1]);


	public override string GetDescription(int quantity)
	{
        return Utu.Tr("STICKER_TROLL", GetGainHowManyStars(quantity), ChanceToStop);
    }

	public override string GetCardDescription(int quantity, Card card)
	{
		return Utu.Tr("STICKER_TROLL_CARD", GetGainHowManyStars(quantity), GetGainHowManyStarsTotal(quantity, card), GetChanceToStop(quantity));
	}

	private int GetGainHowManyStarsTotal(int quantity, Card card)
	{
		// With a base of 2 and quantity 2, each sticker is worth 3 stars, so three stickers after
		// this one give 9.
		return GetStickerCountAfter(card) * GetGainHowManyStars(quantity);
	}

	private int GetGainHowManyStars(int quantity)
	{
		return GainHowManyStars + (quantity - 1);
	}
	
	private int GetChanceToStop(int quantity)
	{
		// With a base chance of 30 and quantity 3, the chance is 30 - 20 = 10; it is clamped so it
		// never goes below zero.
		return Mathf.Max(0, ChanceToStop - (10 * (quantity - 1)));
	}

	public override string[] GetKeywords(int quantity)
	{
		return new string[] { "stop" };
	}

	private int GetStickerCountAfter(Card card)
	{
        // Only visible stickers count, sorted by ascending Priority. The first one whose type name
        // matches this class sets the result, and the result is 0 if none matches.
        var stickers = card.GetStickerEffects().Where(s => s.Visible).OrderBy(e => e.Priority).ToList();
        for (int i = 0; i < stickers.Count; i++)
		{
			if (stickers[i].StickerResourceType == GetType().ToString())
			{
				return stickers.Count - 1 - i;
			}
		}

		return 0;
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		yield return game.AddFav(GetGainHowManyStarsTotal(quantity, card), isPlayer);
		// Randf is compared with the percentage divided by 100, so a chance of 0 never stops the
		// card.
		if (RunInfo.RNG.Randf() < GetChanceToStop(quantity) / 100.0f)
		{
			card.StopCardResolve();
        }
    }
}
