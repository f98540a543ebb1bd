/*
 * Moustache sticker: both sides draw one card at a time until each hand reaches a target size, a
 * parameter plus one for each extra copy. The loop continues while either side still needs cards
 * and has cards in its draw or discard pile. Within each pass, the resolving side draws first.
 */
using Godot;
using System;
using System.Collections;
using System.Linq;

public class StickerEffect_Moustache : StickerEffectResource, IResolvable
{
    private int UntilHowManyCardsInHand
    {
        get { return int.Parse(this.Data.Parameters[0]); }
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_MOUSTACHE", GetUntilHowManyCardsInHand(quantity));
    }

    private int GetUntilHowManyCardsInHand(int quantity)
    {
        return UntilHowManyCardsInHand + (quantity - 1);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[0];
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // The loop stops once every side is either at the target or has both piles empty.
        while (NeedsToDrawMore(game, quantity, true) && CanDrawMore(game, true) ||
               NeedsToDrawMore(game, quantity, false) && CanDrawMore(game, false))
        {
            // Conditions are checked again for each side, so a side that is done is skipped while
            // the other keeps drawing.
            if (NeedsToDrawMore(game, quantity, isPlayer) && CanDrawMore(game, isPlayer))
            {
                yield return game.DrawCards(isPlayer, 1);
            }
            if (NeedsToDrawMore(game, quantity, !isPlayer) && CanDrawMore(game, !isPlayer))
            {
                yield return game.DrawCards(!isPlayer, 1);
            }
        }
    }

    private int GetHandSize(Game game, bool isPlayer)
    {
        // For the player, cards waiting in the play queue count toward hand size; for the
        // opponent, only the hand counts.
        return (isPlayer ? game.GetPlayerHandAndPlayQueueCards() : game.NPCHand.Cards).Count();
    }

    private bool NeedsToDrawMore(Game game, int quantity, bool isPlayer)
    {
        // The hand must be strictly below the target. With a target of 5 and 4 cards in hand, one
        // more card is drawn.
        return GetHandSize(game, isPlayer) < GetUntilHowManyCardsInHand(quantity);
    }

    private bool CanDrawMore(Game game, bool isPlayer)
    {
        // A side can draw if its draw pile has cards, or failing that, its discard pile.
        var drawPile = isPlayer ? game.PlayerDraw : game.NPCDraw;
        if (drawPile.Cards.Any())
        {
            return true;
        }

        var discardPile = isPlayer ? game.PlayerDiscard : game.NPCDiscard;
        return discardPile.Cards.Any();
    }
}
