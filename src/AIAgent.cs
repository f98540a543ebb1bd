/*
 * Defines the base for computer opponents. Subclasses decide whether to start with a card or
 * candy, which card to play, what to discard and which counter to remove. The base supplies a
 * discard loop built on two subclass hooks, a factory that picks the agent by type name at run
 * time, and hand-search helpers. Each search helper scans cards in the order given and returns the
 * first match, so that order decides ties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Godot;

public abstract class AIAgent
{
    public abstract StartSelection EvaluateCardOrCandySelection(Game game, CardPile cards, int candyCount);
    public enum StartSelection
    {
        Card,
        Candy
    }

    /// <summary>
    /// A null result means the agent plays no card.
    /// </summary>
    public abstract Card? EvaluateCardToPlay(Game game, CardPile cards, int candyCount, int cardsPlayed, bool tryPlayInOrder);

    /// <summary>
    /// Fills the set in two phases, each time offering only cards not yet chosen. First it keeps
    /// asking the subclass for optional discards until the hook declines or discardMax is reached.
    /// Then, if fewer than discardMin were chosen, it forces mandatory picks until the minimum is
    /// met or the hand runs out. Example: min 2, max 3, and the hook offers one card then declines;
    /// the second loop adds one mandatory card, giving 2.
    /// </summary>
    public HashSet<Card> EvaluateCardsToDiscard(Game game, List<Card> hand, int discardMin, int discardMax)
    {
        HashSet<Card> cardsToDiscard = new HashSet<Card>();

        while(cardsToDiscard.Count < discardMax && TryGetOptionalDiscard(game, hand.Where(c => !cardsToDiscard.Contains(c)), discardMax - cardsToDiscard.Count, out Card? optional))
        {
            cardsToDiscard.Add(optional!);
        }

        while(cardsToDiscard.Count < discardMin && hand.Count > cardsToDiscard.Count)
        {
            Card mandatoryCard = GetMandatoryDiscard(game, hand.Where(c => !cardsToDiscard.Contains(c)));

            if(mandatoryCard == null)
            {
                GD.PrintErr("'mandatoryCard == null' when AI was asked to discard one");
                cardsToDiscard.Add(hand.First());
            }
            else
            {
                cardsToDiscard.Add(mandatoryCard);
            }
        }

        return cardsToDiscard;
    }

    /// <summary>
    /// Returning false ends the optional phase. howManyMoreToDiscard is discardMax minus the cards
    /// already chosen, so it is at least 1 whenever this is called.
    /// </summary>
    protected abstract bool TryGetOptionalDiscard(Game game, IEnumerable<Card> hand, int howManyMoreToDiscard, out Card? optionalDiscard);

    /// <summary>
    /// Called only while fewer than discardMin cards are chosen and the hand holds more cards than
    /// have been chosen.
    /// </summary>
    protected abstract Card GetMandatoryDiscard(Game game, IEnumerable<Card> hand);

    public abstract CounterResource? EvaluateCounterToRemove(Game game);

    /// <summary>
    /// Assembly.GetType needs the full type name, including any namespace, and the type needs a
    /// public parameterless constructor for Activator.CreateInstance. An unknown name or failed
    /// construction throws instead of falling back to the default agent.
    /// </summary>
    public static AIAgent Create(string aiAgent)
    {
        if(string.IsNullOrEmpty(aiAgent))
        {
            GD.Print($"Opponent AI Created: {nameof(Default_AIAgent)}");
            return new Default_AIAgent();
        }
        
        var type = (Assembly.GetAssembly(typeof(AIAgent)) ?? throw new Exception("Failed to get assembly"))
            .GetType(aiAgent) ?? throw new Exception($"Failed to find type: '{aiAgent}'");

        AIAgent agent = (AIAgent)(Activator.CreateInstance(type) ?? throw new Exception($"Failed to create instance of '{type}'"));
        GD.Print($"Opponent AI Created: {aiAgent}");
        return agent;
    }

    /// <summary>
    /// Starts from zero, so an empty hand yields 0.
    /// </summary>
    protected int GetHightestCardCost(CardPile hand)
    {
        int highestCost = 0;
        foreach(var card in hand.Cards)
        {
            if(card.CardCost.Cost > highestCost)
            {
                highestCost = card.CardCost.Cost;
            }
        }

        return highestCost;
    }

    /// <summary>
    /// Matches only when a sticker's resource type is exactly T; a resource of a type derived from
    /// T does not count.
    /// </summary>
    protected bool TryFindCardWithStickerEffect<T>(List<Card> cards, out Card foundCard) where T : StickerEffectResource
    {
        foreach(var card in cards)
        {
            if(card.GetStickers().Any(x => x.Sticker.Resource.GetType() == typeof(T)))
            {
                foundCard = card;
                return true;
            }
        }

        foundCard = null;
        return false;
    }

    /// <summary>
    /// Looks only at the first card carrying the effect. If that card costs more than candyCount
    /// the method fails, even when a later card with the effect is affordable. Example: costs 5
    /// then 2 with candyCount 3 gives false.
    /// </summary>
    protected static bool TryGetCard<T>(IEnumerable<Card> cards, int candyCount, out Card? card) where T : StickerEffectResource
    {
        card = cards.FirstOrDefault(c => c.HasStickerEffect<T>());
        if(card is not null)
        {
            if(card.CardCost.Cost <= candyCount)
            {
                return true;
            }
        }

        card = null;
        return false;
    }

    protected static bool TryGetCard<T>(IEnumerable<Card> cards, out Card? card) where T : StickerEffectResource
    {
        card = cards.FirstOrDefault(c => c.HasStickerEffect<T>());
        if(card is not null)
        {
            return true;
        }

        card = null;
        return false;
    }

    /// <summary>
    /// Each sticker's resource builds its keyword list from the sticker's GetQuantity method, and
    /// the keyword must match an entry exactly.
    /// </summary>
    protected bool TryFindCardWithKeyword(string keyword, List<Card> cards, out Card? foundCard)
    {
        foreach(var card in cards)
        {
            if(card.GetStickers().Any(x => x.Sticker.Resource.GetKeywords(x.Sticker.GetQuantity).Contains(keyword)))
            {
                foundCard = card;
                return true;
            }
        }

        foundCard = null;
        return false;
    }

    /// <summary>
    /// A card counts as empty only when it has no stickers at all, whatever its cost.
    /// </summary>
    protected bool TryFindEmptyCard(List<Card> cards, out Card? foundCard)
    {
        foreach(var card in cards)
        {
            if(!card.GetStickers().Any())
            {
                foundCard = card;
                return true;
            }
        }

        foundCard = null;
        return false;
    }

    protected bool TryFindFreeCard(List<Card> cards, out Card? foundCard)
    {
        foreach(var card in cards)
        {
            if(card.CardCost.Cost == 0)
            {
                foundCard = card;
                return true;
            }
        }

        foundCard = null;
        return false;
    }

    protected int GetHandCost(CardPile hand)
    {
        int currentCardCost = 0;
        foreach(var singleCard in hand.Cards)
        {
            currentCardCost += singleCard.CardCost.Cost;
        }

        return currentCardCost;
    }

    protected int GetCostOfCards(IEnumerable<Card> cards)
    {
        int currentCardCost = 0;
        foreach(var singleCard in cards)
        {
            currentCardCost += singleCard.CardCost.Cost;
        }

        return currentCardCost;
    }

    /// <summary>
    /// Starts from int.MaxValue, so an empty hand returns int.MaxValue rather than 0.
    /// </summary>
    protected int GetLowestCardCost(CardPile hand)
    {
        int lowestCost = int.MaxValue;
        foreach(var card in hand.Cards)
        {
            if(card.CardCost.Cost < lowestCost)
            {
                lowestCost = card.CardCost.Cost;
            }
        }

        return lowestCost;
    }
}
