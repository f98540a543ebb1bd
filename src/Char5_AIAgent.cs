/*
 * Plays around police-car cards. It picks Card at the start unless it holds an affordable police
 * car plus at least 3 other cards, and plays the cheapest police car once that holds. It falls
 * back to a star card only when no police car is in hand, and it discards airplanes, taxis or
 * low-sticker cards optionally. Counter removal reuses Char2_AIAgent's logic.
 */
using System.Collections.Generic;
using System.Linq;

public class Char5_AIAgent : AIAgent
{
    public override StartSelection EvaluateCardOrCandySelection(Game game, CardPile cards, int candyCount)
    {
        Card policeCar = cards.Cards.FirstOrDefault(c => c.HasStickerEffect<StickerEffect_PoliceCar>());
        if (cards.Cards.Count(c => c != policeCar && !c.HasStickerEffect<StickerEffect_PoliceCar>()) < 3 || policeCar == null || policeCar.CardCost.Cost > candyCount)
        {
            return StartSelection.Card;
        }

        return StartSelection.Candy;
    }
    
    public override Card? EvaluateCardToPlay(Game game, CardPile pile, int candyCount, int cardsPlayed, bool tryPlayInOrder)
    {
        // The cheapest police car is played only when it fits candyCount and 3 or more non-police
        // cards are in the pile; otherwise nothing is played.
        Card policeCar = pile.Cards.OrderBy(c => c.CardCost.Cost).FirstOrDefault(c => c.HasStickerEffect<StickerEffect_PoliceCar>());
        if(policeCar == null && TryGetCard<StickerEffect_Star>(pile.Cards, candyCount, out Card card)) return card;
	    if (policeCar != null && policeCar.CardCost.Cost <= candyCount && pile.Cards.Count(c => c != policeCar && !c.HasStickerEffect<StickerEffect_PoliceCar>()) >= 3) return policeCar;

        return null;
    }
    
    protected override bool TryGetOptionalDiscard(Game game, IEnumerable<Card> hand, int howManyMoreToDiscard, out Card optionalDiscard)
    {
	    Card[] cards = hand.ToArray();
	    // Airplane beats Taxi, then comes the non-police card with the fewest stickers; a hand of
	    // only police cars returns false.
	    optionalDiscard = cards.FirstOrDefault(c => c.HasStickerEffect<StickerEffect_Airplane>()) ?? cards.FirstOrDefault(c => c.HasStickerEffect<StickerEffect_Taxi>()) ?? cards.OrderBy(c => c.GetStickerCount()).FirstOrDefault(c => !c.HasStickerEffect<StickerEffect_PoliceCar>());
        return optionalDiscard != null;
    }

    protected override Card GetMandatoryDiscard(Game game, IEnumerable<Card> hand)
    {
	    return hand.FirstOrDefault();
    }

    public override CounterResource EvaluateCounterToRemove(Game game)
    {
	    return Char2_AIAgent.EvaluateCounterToRemove_Char2(game);
    }
}
