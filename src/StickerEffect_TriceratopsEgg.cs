/*
 * Runs as an egg sticker that hatches after a set number of end-turn resolutions: each end turn
 * adds one to IncrementCount, and once that reaches the first parameter every egg sticker on the
 * card is swapped for a Triceratops sticker. The swaps happen one at a time, each after its hatch
 * animation finishes. The sticker labels borrow the Triceratops resource's texts. Resolve does
 * nothing, so all behaviour runs through the end-turn hook.
 */
using Godot;
using System.Collections;
using System.Linq;

public partial class StickerEffect_TriceratopsEgg : StickerEffectResource, IResolvable, IOnStickerEndTurnResolvable, IHoldable
{
	protected int IncubateTime => int.Parse(Data.Parameters[0]);

    public override int CandyCost => 0;

    public override string GetDescription(int quantity)
	{
        // Turns remaining is IncubateTime minus IncrementCount; with a parameter of 3 and one end
        // turn passed, the text shows 2.
        return Utu.Tr("STICKER_DINOSAUREGG_SPECIFIC", IncubateTime - IncrementCount);
    }

	public override string GetCardDescription(int quantity, Card card)
	{
		// The plural text is used when more than one similar sticker is on the card, and it also
		// receives that count.
		return SimilarStickerCount(card) == 1 ? Utu.Tr("STICKER_DINOSAUREGG_SPECIFIC", IncubateTime - IncrementCount) : Utu.Tr("STICKER_DINOSAUREGG_SPECIFIC_PLURAL", IncubateTime - IncrementCount, SimilarStickerCount(card));
	}

	public override string GetStickerLabel(int quantity)
	{
        return GameDb.StickerRepository.CreateResource("Triceratops", StickerEffect).GetDescription(quantity);
    }

    public override string GetStickerSubLabel(int quantity)
	{
        return GameDb.StickerRepository.CreateResource("Triceratops", StickerEffect).GetCardSubDescription(quantity);
    }

    public override int GetStickerGoldCount(int total, int holo, int gold)
	{
		return gold;
	}

    public override int GetStickerHoloCount(int total, int holo, int gold)
    {
        return holo;
    }

	public override string[] GetKeywords(int quantity)
	{
		return new string[] { "hold" };
	}

	public int IncrementCount { get; set; }

	public IEnumerator OnStickerEndTurnResolvable_Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// The count goes up before the labels refresh, so the displayed remaining turns already
		// include this turn.
		IncrementCount++;
        card.UpdateAllLabels();
		if (IncrementCount >= IncubateTime)
		{
			int spawnCount = 0;
			// The exact type check skips subclasses. ToList fixes the set of eggs before the loop
			// starts replacing stickers on the card.
			foreach (Sticker sticker in card.GetAllStickers().Where(x => x.Resource.GetType() == typeof(StickerEffect_TriceratopsEgg)).ToList())
			{
				sticker.Play_Hatch_Animation();
                // Yielding null once per frame holds this coroutine until the animation stops, so
                // each egg hatches only after the previous one has.
                while (sticker.AnimationPlayer.IsPlaying())
                {
					yield return null;
                }
				spawnCount++;
				card.ReplaceSticker(game, sticker, "Triceratops", sticker.StickerEffect, sticker.IsOwnedByPlayer);
            }
        }
    }

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		yield break;
	}
}
