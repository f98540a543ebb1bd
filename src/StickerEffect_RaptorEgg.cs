/*
 * Turns a sticker into an egg that counts end-of-turn callbacks. Once the count reaches the
 * incubation parameter, it hatches every sticker of this exact type on the card into Raptor
 * stickers, one after another. The card text shows the turns left from IncrementCount. The sticker
 * labels borrow the text of a freshly created Raptor resource, which previews the hatched effect.
 * The ordinary Resolve step does nothing, and all behaviour lives in the end-turn hook.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class StickerEffect_RaptorEgg : StickerEffectResource, IResolvable, IOnStickerEndTurnResolvable, IHoldable
{
    /// <summary>
    /// First data parameter, parsed again on every read; a value that is not an integer makes
    /// int.Parse throw.
    /// </summary>
    protected int IncubateTime { get { return int.Parse(Data.Parameters[0]); } }

    public override int CandyCost
    {
        get
        {
            return 0;
        }
    }

    public override string GetDescription(int quantity)
    {
        // Shows the turns left, e.g. IncubateTime 2 after one end of turn gives 2 - 1 = 1.
        return Utu.Tr("STICKER_DINOSAUREGG_SPECIFIC", IncubateTime - IncrementCount);
    }

    public override string GetCardDescription(int quantity, Card card)
    {
        if (SimilarStickerCount(card) != 1)
        {
            return Utu.Tr("STICKER_DINOSAUREGG_SPECIFIC_PLURAL", IncubateTime - IncrementCount, SimilarStickerCount(card));
        }
        return Utu.Tr("STICKER_DINOSAUREGG_SPECIFIC", IncubateTime - IncrementCount);
    }

    public override string GetStickerLabel(int quantity)
    {
        return GameDb.StickerRepository.CreateResource("Raptor", StickerEffect).GetDescription(quantity);
    }

    public override string GetStickerSubLabel(int quantity)
    {
        return GameDb.StickerRepository.CreateResource("Raptor", StickerEffect).GetCardSubDescription(quantity);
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
        IncrementCount++;
        // The labels are refreshed before the hatch check, so the countdown text is current even
        // on the turn the egg hatches.
        card.UpdateAllLabels();
        if (IncrementCount >= IncubateTime)
        {
            int spawnCount = 0;
            // The comparison is on the exact type, so subclasses are not hatched; ToList builds
            // the list before any sticker is replaced in the loop.
            List<Sticker> eggStickers = card.GetAllStickers().Where(x => x.Resource.GetType() == typeof(StickerEffect_RaptorEgg)).ToList();
            foreach (Sticker sticker in eggStickers)
            {
                sticker.Play_Hatch_Animation();
                // Yields one frame at a time until this egg's hatch animation stops, so eggs hatch
                // strictly one after another.
                while (sticker.AnimationPlayer.IsPlaying())
                {
                    yield return null;
                }

                spawnCount++;
                // The replacement keeps the old sticker's StickerEffect and its owner.
                card.ReplaceSticker(game, sticker, "Raptor", sticker.StickerEffect, sticker.IsOwnedByPlayer);
            }

        }

    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        yield break;
    }
}
