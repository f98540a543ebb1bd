/*
 * Lets the resolving side discard cards, then grants candy for each card actually discarded.
 * Resolve counts discards through the callback it passes to game.DiscardCards and adds candy only
 * after that coroutine finishes. The candy step must stay after the discard. The discard prompt
 * texts use the same per-discard rate as the main description.
 */
using System.Collections;
using System.Collections.Generic;
using Godot;

/// <summary>
/// Ambulance: Discard up to 2 cards from your hand, get 2 candy for each discard
/// </summary>
public class StickerEffect_Ambulance : StickerEffectResource, IResolvable
{
    private int DiscardLimit => int.Parse(Data.Parameters[0]);
    private int AddCandyPerDiscard => int.Parse(Data.Parameters[1]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_AMBULANCE", DiscardLimit, GetHowMuchCandyPerDiscard(quantity));
    }

    private int GetHowMuchCandyPerDiscard(int quantity)
    {
        // Extra copies add 1 each rather than multiplying: a base of 2 with quantity 3 gives 2 + 2
        // = 4 candy per discard.
        return AddCandyPerDiscard + (quantity - 1);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { };
    }

    public override string GetDiscardDescription(int quantity, List<Card> cardsToDiscard, int totalCards, int iconSize)
    {
        return $"[center]{Utu.Tr("STICKER_AMBULANCE_DISCARD", DiscardLimit)}[/center]";
    }


    public override string GetDiscardEffectDescription(int quantity, List<Card> cards, int iconSize)
    {
        return $"[center]{Utu.Tr("STICKER_AMBULANCE_DISCARD_EFFECT", GetHowMuchCandyPerDiscard(quantity))}[/center]";
    }

    public override string GetDiscardEffectDescriptionAfterSelection(int quantity, List<Card> cards, int iconSize)
    {
        // Shows the size of the current selection, so this text changes as cards are picked.
        return $"[center]{Utu.Tr("STICKER_AMBULANCE_DISCARD_SELECTION", cards.Count)}[/center]";
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        int discardCount = 0;

        yield return game.DiscardCards(_ => { discardCount++; },
            isPlayer,
            this,
            quantity,
            0,
            DiscardLimit);

        // With zero discards AddCandy is still called, with 0. For example, 2 discards at 4 candy
        // per discard gives 8.
        yield return game.AddCandy(discardCount * GetHowMuchCandyPerDiscard(quantity), isPlayer, true);


    }
}
