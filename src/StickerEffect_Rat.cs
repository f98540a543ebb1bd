/*
 * Steals cards for the resolving side through game.StealCards, StealCount per copy. When a TopHat
 * effect shares the card, the card text switches to another translation key that carries the same
 * number.
 */
using System.Collections;
using System.Collections.Generic;
using Godot;

public partial class StickerEffect_Rat : StickerEffectResource, IResolvable
{
    private int StealCount { get { return int.Parse(Data.Parameters[0]); } }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_RAT", quantity * StealCount);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { };
    }

    public override string GetCardDescription(int quantity, Card card)
    {
        // The found sticker is discarded; only its presence on the card matters.
        if(card.TryGetStickerByStickerEffectType<StickerEffect_TopHat>(out _))
        {
            return Utu.Tr("STICKER_RAT_EASTEREGG", quantity * StealCount);
        }
        else
        {
            return Utu.Tr("STICKER_RAT", quantity * StealCount);
        }
    }
    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // e.g. StealCount 1 with quantity 2 steals 2 cards.
        yield return game.StealCards(isPlayer, quantity * StealCount);
    }
}
