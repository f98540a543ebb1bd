/*
 * An egg that hatches into a Brontosaurus sticker after a set number of turns. IncrementCount
 * lives on this resource and goes up at each end of turn. The description shows the turns that
 * remain. The label and sub-label show the Brontosaurus text, so the player sees what will hatch.
 * Playing the egg does nothing and costs no candy; all its work happens in the end-of-turn hook.
 */
using Godot;
using System.Collections.Generic;
using System.Linq;


public class StickerEffect_BrontosaurusEgg : StickerEffectResource, IResolvable, IOnStickerEndTurnResolvable, IHoldable
{
    protected int IncubateTime => int.Parse(Data.Parameters[0]);
    /// <summary>
    /// Counts the turns that have ended so far; IncubateTime minus this is the number shown as
    /// remaining.
    /// </summary>
    public int IncrementCount { get; set; }

    public override int CandyCost => 0;

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_DINOSAUREGG_SPECIFIC", IncubateTime - IncrementCount);
    }
    public override string GetCardDescription(int quantity, Card card)
    {
        // The plural text also shows how many similar stickers the card carries.
        if (SimilarStickerCount(card) == 1)
            return Utu.Tr("STICKER_DINOSAUREGG_SPECIFIC", IncubateTime - IncrementCount);
        return Utu.Tr("STICKER_DINOSAUREGG_SPECIFIC_PLURAL", IncubateTime - IncrementCount, SimilarStickerCount(card));
    }

    public override string GetStickerLabel(int quantity)
    {
        // Makes a Brontosaurus resource with the same effect value, only to borrow its text.
        return GameDb.StickerRepository.CreateResource("Brontosaurus", StickerEffect).GetDescription(quantity);
    }

    public override string GetStickerSubLabel(int quantity)
    {
        return GameDb.StickerRepository.CreateResource("Brontosaurus", StickerEffect).GetCardSubDescription(quantity);
    }

    /// <summary>
    /// Passes through the gold count it is given, ignoring the total and holo counts.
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

    public System.Collections.IEnumerator OnStickerEndTurnResolvable_Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        ++IncrementCount;
        // Labels are refreshed at once, so the countdown shown changes even on turns when nothing
        // hatches.
        card.UpdateAllLabels();

        if (IncrementCount >= IncubateTime)
        {
            var spawnCount = 0;

            // Matches on the exact runtime type, so every egg on the card is hatched here, not
            // only this one.
            var eggStickers = card.GetAllStickers().Where(x => x.Resource.GetType() == typeof(StickerEffect_BrontosaurusEgg)).ToList();

            foreach (var sticker in eggStickers)
            {
                sticker.Play_Hatch_Animation();
                // Waits frame by frame until each egg's hatch animation has finished before
                // replacing it, so the eggs hatch one after another.
                while (sticker.AnimationPlayer.IsPlaying())
                {
                    yield return null;
                }
                // The new Brontosaurus keeps the egg's effect value and its owner.
                card.ReplaceSticker(game, sticker, "Brontosaurus", sticker.StickerEffect, sticker.IsOwnedByPlayer);
                spawnCount++;
            }
        }
    }

    public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        yield break;
    }
}
