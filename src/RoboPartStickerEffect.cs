/*
 * Counts robo-part stickers on a card and hands that count to subclasses when they resolve. The
 * count is taken at the moment Resolve runs, so it reflects the card's stickers at that time.
 */
using System.Collections;
using System.Collections.Generic;

public abstract class ResolvableRoboPartStickerEffectResource : RoboPartStickerEffectResource, IResolvable
{
    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var roboPartCount = GetRoboPartCount(card);
        yield return Resolve(game, isPlayer, quantity, card, roboPartCount);
    }

    protected abstract IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card, int roboPartCount);
}

public abstract class RoboPartStickerEffectResource : StickerEffectResource
{
    public int GetRoboPartCount(Card card)
    {
        var roboPartCount = 0;

        foreach (var sticker in card.GetAllStickers())
        {
            if (sticker.Resource is RoboPartStickerEffectResource)
            {
                // Sums sticker quantities rather than entries, and matches any
                // RoboPartStickerEffectResource subclass, including this one. A card with no such
                // stickers gives 0.
                roboPartCount += sticker.GetQuantity;
            }
        }

        return roboPartCount;
    }
}
