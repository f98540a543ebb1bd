/*
 * Holds an egg sticker until it hatches into a "TRex" sticker. Each end turn adds one to
 * IncrementCount and refreshes the card's labels. When the count reaches IncubateTime, each
 * sticker of exactly this type on the card hatches in turn and is replaced, keeping its effect and
 * owner. Playing the card resolves nothing, and labels preview the hatched "TRex" sticker through
 * a newly created resource.
 */
using Godot;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class StickerEffect_TRexEgg : StickerEffectResource, IResolvable, IOnStickerEndTurnResolvable, IHoldable
{
    /// <summary>
    /// Parsed from the first data parameter on each read, so a value that is not an integer throws
    /// a FormatException.
    /// </summary>
    protected int IncubateTime => int.Parse(Data.Parameters[0]);

    public override int CandyCost { get { return 0; } }
    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_DINOSAUREGG_SPECIFIC", IncubateTime - IncrementCount);
    }

	public override string GetCardDescription(int quantity, Card card)
	{
        // A SimilarStickerCount of zero or more than one selects the plural string with that
        // count. Both strings show IncubateTime minus IncrementCount.
        if (SimilarStickerCount(card) != 1)
        {
            return Utu.Tr("STICKER_DINOSAUREGG_SPECIFIC_PLURAL", IncubateTime - IncrementCount, SimilarStickerCount(card));
        }
        
        return Utu.Tr("STICKER_DINOSAUREGG_SPECIFIC", IncubateTime - IncrementCount);
    }

    public override string GetStickerLabel(int quantity)
    {

        // A fresh "TRex" resource is created on each call and given this sticker's StickerEffect.
        return GameDb.StickerRepository.CreateResource("TRex", StickerEffect).GetDescription(quantity);

    }
    public override string GetStickerSubLabel(int quantity)
    {
        return GameDb.StickerRepository.CreateResource("TRex", StickerEffect).GetCardSubDescription(quantity);
    }
    /// <summary>
    /// Returns the gold count unchanged, ignoring total and holo.
    /// </summary>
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
    /// End turns counted on this resource, starting at 0.
    /// </summary>
    public int IncrementCount { get; set; } = 0;
    #endregion

    #region OnStickerEndTurnResolvable

    /// <summary>
    /// The increment comes before the check. With IncubateTime 2, the second end turn hatches, and
    /// labels show the new countdown first.
    /// </summary>
    public IEnumerator OnStickerEndTurnResolvable_Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        IncrementCount++;
        card.UpdateAllLabels();

        if (IncrementCount >= IncubateTime)
        {
            // The exact type match leaves out derived sticker types. ToList fixes the set before
            // any replacement happens.
            List<Sticker> stickers = card.GetAllStickers()
                .Where(x => x.Resource.GetType() == typeof(StickerEffect_TRexEgg))
                .ToList();

            foreach (Sticker sticker in stickers)
            {
                sticker.Play_Hatch_Animation();

                // Yields one frame at a time until the hatch animation ends, so each replacement
                // follows its own egg's animation.
                while(sticker.AnimationPlayer.IsPlaying())
                {
                    yield return null;
                }

                card.ReplaceSticker(game, sticker, "TRex", sticker.StickerEffect, sticker.IsOwnedByPlayer);
            }


        }
    }

    #endregion

    /// <summary>
    /// Playing the card does nothing, because hatching is driven only by end turns.
    /// </summary>
    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        yield break;
    }
}
