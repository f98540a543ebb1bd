/*
 * Holds an egg sticker on a card until it hatches. Each end turn adds one to IncrementCount, and
 * labels are refreshed straight away. Once the count reaches IncubateTime, every sticker of
 * exactly this type on the card plays its hatch animation in turn and is replaced with a
 * "Stegosaur" sticker. Resolve does nothing, so playing the card never advances or triggers the
 * egg. Its labels come from a freshly created "Stegosaur" resource, so they preview the hatched
 * sticker.
 */
using Godot;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

public class StickerEffect_StegosaurEgg : StickerEffectResource, IResolvable, IOnStickerEndTurnResolvable, IHoldable
{
	/// <summary>
	/// Parsed from the first data parameter on every read, so a value that is not an integer throws
	/// a FormatException.
	/// </summary>
	protected int IncubateTime => int.Parse(Data.Parameters[0]);

	public override int CandyCost { get { return 0; } }
    /// <summary>
    /// Shows the turns left, which is IncubateTime minus IncrementCount. For example, with
    /// IncubateTime 3 after one end turn, it shows 2.
    /// </summary>
    public override string GetDescription(int quantity)
	{ 
        return Utu.Tr("STICKER_DINOSAUREGG_SPECIFIC", IncubateTime - IncrementCount);
    }

	public override string GetCardDescription(int quantity, Card card)
	{
		// Any count other than one, zero included, picks the plural string and passes that count.
		if(SimilarStickerCount(card) != 1)
        {
            return Utu.Tr("STICKER_DINOSAUREGG_SPECIFIC_PLURAL", IncubateTime - IncrementCount, SimilarStickerCount(card));
        }

        return Utu.Tr("STICKER_DINOSAUREGG_SPECIFIC", IncubateTime - IncrementCount);
    }

    public override string GetStickerLabel(int quantity)
    {
        // Built from a new "Stegosaur" resource that receives this sticker's StickerEffect, so the
        // text matches what the egg will become.
        return GameDb.StickerRepository.CreateResource("Stegosaur", StickerEffect).GetDescription(quantity);
    }

    public override string GetStickerSubLabel(int quantity)
    {
        return GameDb.StickerRepository.CreateResource("Stegosaur", StickerEffect).GetCardSubDescription(quantity);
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

    #region Holdable
    /// <summary>
    /// Number of end turns counted so far on this resource. It starts at 0.
    /// </summary>
    public int IncrementCount { get; set; } = 0;
    #endregion

    #region OnStickerEndTurnResolvable

    /// <summary>
    /// The count is bumped before the check. With IncubateTime 3, the third end turn hatches.
    /// </summary>
    public IEnumerator OnStickerEndTurnResolvable_Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        IncrementCount++;
        card.UpdateAllLabels();

        if (IncrementCount >= IncubateTime)
        {
            // An exact GetType match, so subclasses are left out. ToList takes a snapshot, so the
            // loop does not walk the card's stickers while they are being replaced.
            List<Sticker> stickers = card.GetAllStickers()
                .Where(x => x.Resource.GetType() == typeof(StickerEffect_StegosaurEgg))
                .ToList();

            foreach (Sticker sticker in stickers)
            {
                sticker.Play_Hatch_Animation();

                // Waits frame by frame until this egg's animation stops, so eggs hatch one after
                // another.
                while (sticker.AnimationPlayer.IsPlaying())
                {
                    yield return null;
                }

                // The replacement keeps the egg's StickerEffect and its owner.
                card.ReplaceSticker(game, sticker, "Stegosaur", sticker.StickerEffect, sticker.IsOwnedByPlayer);
            }
        }
    }

    #endregion

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        yield break;
    }
}
