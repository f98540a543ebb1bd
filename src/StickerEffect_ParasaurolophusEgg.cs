/*
 * Counts end-of-turn resolutions on this egg. Once the count reaches the first parameter, every
 * egg sticker of this exact type on the card plays a hatch animation and is replaced by a
 * Parasaurolophus sticker that keeps its StickerEffect and owner. The normal Resolve does nothing.
 * Label and sub-label show the text of the Parasaurolophus the egg will become, and descriptions
 * show the turns left.
 */
using System.Collections;
using System.Linq;
using Godot;

public class StickerEffect_ParasaurolophusEgg : StickerEffectResource,
    IResolvable, IOnStickerEndTurnResolvable, IHoldable
{
    protected int IncubateTime => int.Parse(Data.Parameters[0]);

    public override int CandyCost => 0;
    public override string GetDescription(int quantity)
    {
        // Turns left is IncubateTime minus IncrementCount, so an incubate time of 3 after one end
        // turn shows 2.
        return Utu.Tr("STICKER_DINOSAUREGG_SPECIFIC",
            IncubateTime - IncrementCount
        );
    }

    public override string GetCardDescription(int quantity, Card card)
    {
        // The plural text is used whenever the count of similar stickers is not exactly one,
        // including zero.
        if (SimilarStickerCount(card) != 1)
        {
            return Utu.Tr("STICKER_DINOSAUREGG_SPECIFIC_PLURAL",
                IncubateTime - IncrementCount,
                SimilarStickerCount(card)
            );
        }

        return Utu.Tr("STICKER_DINOSAUREGG_SPECIFIC",
            IncubateTime - IncrementCount
        );
    }

    public override string GetStickerLabel(int quantity)
    {
        // Builds a temporary Parasaurolophus resource with the same StickerEffect value, so the
        // egg's label shows the hatched sticker's description.
        return GameDb.StickerRepository.CreateResource(
            new StringName("Parasaurolophus"), StickerEffect
        ).GetDescription(quantity);
    }

    public override string GetStickerSubLabel(int quantity)
    {
        return GameDb.StickerRepository.CreateResource(
            new StringName("Parasaurolophus"), StickerEffect
        ).GetCardSubDescription(quantity);
    }

    public override int GetStickerGoldCount(int total, int holo, int gold)
    {
        // Gold and holo counts pass through unchanged; the total is ignored.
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
    /// <summary>
    /// Lives on this resource, rises by one per end-turn resolve, and is compared against
    /// IncubateTime.
    /// </summary>
    public int IncrementCount { get; set; }

    public IEnumerator OnStickerEndTurnResolvable_Resolve(
        Game game, bool isPlayer, int quantity, Card card)
    {
        ++IncrementCount;
        // Labels refresh before the hatch check, so the countdown updates on turns that do not
        // hatch.
        card.UpdateAllLabels();
        if (IncrementCount >= IncubateTime)
        {
            // The exact type comparison skips subclasses. The list is materialized first, so the
            // loop walks a fixed set while ReplaceSticker changes the card.
            var eggStickers = card.GetAllStickers()
                .Where(x => x.Resource.GetType() == typeof(StickerEffect_ParasaurolophusEgg))
                .ToList();
            foreach (var eggSticker in eggStickers)
            {
                eggSticker.Play_Hatch_Animation();
                // Waits one frame at a time until the hatch animation stops, so eggs hatch one
                // after another rather than all at once.
                while (eggSticker.AnimationPlayer.IsPlaying())
                {
                    yield return null;
                }

                card.ReplaceSticker(game, eggSticker,
                    new StringName("Parasaurolophus"), eggSticker.StickerEffect,
                    eggSticker.IsOwnedByPlayer);
            }
        }
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        yield break;
    }
}
