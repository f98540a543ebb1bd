/*
 * Checks whether a card's quest-sticker conditions hold in the current game. It returns false at
 * the first unmet condition and true otherwise, including for a card with none of these stickers.
 * Each check reads one sticker's RequiredCount, or its star conversion, and compares it with a
 * hand size, candy count, favour value or counter count taken from game.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class QuestCardExtension
{
    public static bool MeetsQuestRequirements(this Card card, Game game)
    {
        // Sticker types that let a Warlock skip its shield-counter requirement. They are matched
        // by exact runtime type, so subclasses do not count.
        var shieldEffects = new List<Type>() { typeof(StickerEffect_Shield), typeof(StickerEffect_Turtle), typeof(StickerEffect_Shell), typeof(StickerEffect_Knight), typeof(StickerEffect_Cerberus) };
        if (card.HasStickerEffect<StickerEffect_Princess>())
        {
            var stickerEffectResource = card.GetStickerByStickerEffectType<StickerEffect_Princess>().Resource as StickerEffect_Princess;

            // Exact match: the NPC hand size less one must equal RequiredCount, so a RequiredCount
            // of 2 needs 3 cards in NPCHand.
            if (game.NPCHand.Cards.Count() - 1 != stickerEffectResource.RequiredCount)
            {
                return false;
            }
        }

        if (card.HasStickerEffect<StickerEffect_Prince>())
        {
            var stickerEffectResource = card.GetStickerByStickerEffectType<StickerEffect_Prince>().Resource as StickerEffect_Prince;

            // Exact match on the candy left after paying: 5 candy and a cost of 2 pass only when
            // RequiredCount is 3.
            if (game.GetCandyCount(false) - card.CardCost.Cost != stickerEffectResource.RequiredCount)
            {
                return false;
            }
        }

        if (card.HasStickerEffect<StickerEffect_Warlock>())
        {
            var warlockSticker = card.GetStickers().First(s => s.Sticker.Resource is StickerEffect_Warlock);
            // A shield-type sticker with a lower Priority than the Warlock sticker waives the
            // ShieldCounter check below.
            bool hasShield = card.GetStickers().Where(s => shieldEffects.Contains(s.Sticker.Resource.GetType())).Any(s => s.Priority < warlockSticker.Priority);
            if (game.GetCounterCountOfType<ShieldCounter>(Counter.AreaFlags.Opponent) < (warlockSticker.Sticker.Resource as StickerEffect_Warlock).RequiredCount && !hasShield)
            {
                return false;
            }
        }

        if (card.HasStickerEffect<StickerEffect_Cerberus>())
        {
            var stickerEffectResource = card.GetStickerByStickerEffectType<StickerEffect_Cerberus>().Resource as StickerEffect_Cerberus;

            if (game.GetFav(true) < stickerEffectResource.RequiredCount)
            {
                return false;
            }
        }

        if (card.HasStickerEffect<StickerEffect_Castle>())
        {
            var stickerEffectResource = card.GetStickerByStickerEffectType<StickerEffect_Castle>().Resource as StickerEffect_Castle;

            // Counts counters across all areas together.
            if (game.GetCounters(Counter.AreaFlags.All).Count() < stickerEffectResource.RequiredCount)
            {
                return false;
            }
        }

        if (card.HasStickerEffect<StickerEffect_Tower>())
        {
            var stickerEffectResource = card.GetStickerByStickerEffectType<StickerEffect_Tower>().Resource as StickerEffect_Tower;

            if (game.GetCounterCountOfType<QuestCounter>(Counter.AreaFlags.Opponent) < stickerEffectResource.RequiredCount)
            {
                return false;
            }
        }

        if (card.HasStickerEffect<StickerEffect_Rune>())
        {
            // hasGenerateStreak is true whenever the card carries a Warlock sticker, and it lifts
            // the star requirement below.
            bool hasGenerateStreak = card.GetStickers().Any(s => s.Sticker.Resource is StickerEffect_Warlock || s.Sticker.Resource is StickerEffect_Knight && s.Priority < s.Priority);

            var stickerEffectResource = card.GetStickerByStickerEffectType<StickerEffect_Rune>().Resource as StickerEffect_Rune;

            // Otherwise GetFav(false) must reach ConvertHowManyStars times the Rune sticker's
            // quantity; for example, 2 stars per unit and a quantity of 3 need 6.
            if (game.GetFav(false) < (stickerEffectResource.ConvertHowManyStars * card.GetStickerByStickerEffectType<StickerEffect_Rune>().GetQuantity) && !hasGenerateStreak)
            {
                return false;
            }
        }

        return true;
    }
}
