/*
 * Decides between taking a card or candy by comparing hand cost with available candy, and plays or
 * discards only flower cards (Dandelion, Tulip, Rose). Counter removal is handed to
 * Char2_AIAgent's shared routine.
 */
using System.Linq;
using System.Collections.Generic;

public class Boss1_AIAgent : AIAgent
{
    /// <summary>
    /// Candy is chosen only when GetHandCost exceeds the candy on hand. For example, a cost of 5
    /// against 3 candy picks Candy, while 3 against 3 picks Card.
    /// </summary>
    public override StartSelection EvaluateCardOrCandySelection(Game game, CardPile cards, int candyCount) => GetHandCost(cards) > candyCount ? StartSelection.Candy : StartSelection.Card;
    public override Card EvaluateCardToPlay(Game game, CardPile cards, int candyCount, int cardsPlayed, bool tryPlayInOrder)
    {
        // The hand is sorted by ascending cost, so every TryGetCard call below gets cheaper cards
        // first in the array.
        var array = cards.Cards.OrderBy(c => c.CardCost.Cost).ToArray();
        // Dandelion gets top priority only while the opponent area has no DandelionCounter.
        // Otherwise it drops behind Tulip and Rose in the next chain.
        if (
            game.GetCounterCountOfType<DandelionCounter>(Counter.AreaFlags.Opponent) < 1 &&
            TryGetCard<StickerEffect_Dandelion>(array, candyCount, out Card card))
            return card;
            
        if (TryGetCard<StickerEffect_Tulip>(array, candyCount, out card) ||
            TryGetCard<StickerEffect_Rose>(array, candyCount, out card) ||
            TryGetCard<StickerEffect_Dandelion>(array, candyCount, out card))
            return card;

        // Cards without one of the three flower effects are never played by this agent.
        return null;
    }
    protected override bool TryGetOptionalDiscard(Game game, IEnumerable<Card> hand, int howManyMoreToDiscard, out Card optionalDiscard)
    {
        // This agent never makes an optional discard.
        optionalDiscard = null;
        return false;
    }

    protected override Card GetMandatoryDiscard(Game game, IEnumerable<Card> hand)
    {
        var array = hand.OrderBy(c => c.CardCost.Cost).ToArray();
        // The discard priority is Dandelion, then Rose, then Tulip, searched over the cost-sorted
        // array.
        if (TryGetCard<StickerEffect_Dandelion>(array, out Card card) || TryGetCard<StickerEffect_Rose>(array, out card) ||
            TryGetCard<StickerEffect_Tulip>(array, out card))
            return card;

        //otherwise first card is fine
        return array.FirstOrDefault();
    }

    public override CounterResource EvaluateCounterToRemove(Game game) => Char2_AIAgent.EvaluateCounterToRemove_Char2(game);
}
