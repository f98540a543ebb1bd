/*
 * Plays and discards flower cards the same way as Boss1_AIAgent. After those, it picks from
 * affordable cards that pass MeetsRequirements, trying candy-effect cards, then the first card
 * with an IResolvable sticker, then Whistle. Counter removal is delegated to Char2_AIAgent.
 */
using System.Collections.Generic;
using System.Linq;

public class Char10_AIAgent : AIAgent
{
    public override StartSelection EvaluateCardOrCandySelection(Game game, CardPile cards, int candyCount) => GetHandCost(cards) > candyCount ? StartSelection.Candy : StartSelection.Card;

    /// <summary>
    /// Accepts SugarGlider, ChocolateSlab or Cookie in that order, each only if found with cost at
    /// most candyCount. Cake also needs PlayerCandyBar.CandyCount above candyCount + 1. For
    /// example, with candy 2, a Cake costing 2 and a bar of 4, 4 &gt; 3 holds.
    /// </summary>
    public bool TryGetCandyCard(List<Card> cards, int candyCount, Game game, out Card c)
    {
        if (!TryFindCardWithStickerEffect<StickerEffect_SugarGlider>(cards, out c)
            || c.CardCost.Cost > candyCount)
        {
            if (!TryFindCardWithStickerEffect<StickerEffect_ChocolateSlab>(cards, out c)
                || c.CardCost.Cost > candyCount)
            {
                if (!TryFindCardWithStickerEffect<StickerEffect_Cookie>(cards, out c)
                    || c.CardCost.Cost > candyCount)
                    return TryFindCardWithStickerEffect<StickerEffect_Cake>(cards, out c)
                        && c.CardCost.Cost <= candyCount && game.PlayerCandyBar.CandyCount > candyCount + 1;
            }
        }

        return true;
    }

    public override Card EvaluateCardToPlay(Game game, CardPile cards, int candyCount, int cardsPlayed, bool tryPlayInOrder)
    {
        // Play stops after 20 cards in a turn.
        if (cardsPlayed >= 20)
            return null;

        // list holds only affordable cards that pass MeetsRequirements. The flower checks use the
        // unfiltered, cost-sorted array instead, so flower cards skip MeetsRequirements.
        List<Card> list = cards.Cards.Where(c => c.CardCost.Cost <= candyCount && MeetsRequirements(c, game)).ToList();
        var array = cards.Cards.OrderBy(c => c.CardCost.Cost).ToArray();

        if (game.GetCounterCountOfType<DandelionCounter>(Counter.AreaFlags.Opponent) < 1 &&
            TryGetCard<StickerEffect_Dandelion>(array, candyCount, out Card card))
            return card;

        if (TryGetCard<StickerEffect_Tulip>(array, candyCount, out card) ||
            TryGetCard<StickerEffect_Rose>(array, candyCount, out card) ||
            TryGetCard<StickerEffect_Dandelion>(array, candyCount, out card))
            return card;

        Card card2 = null;
        // If nothing is both affordable and allowed, the candy, resolvable and Whistle steps are
        // all skipped.
        if (list.Count == 0)
            return null;

        if (TryGetCandyCard(list, candyCount, game, out card))
            return card;

        foreach(var c in list)
        {
            var stickers = c.GetAllStickers().ToArray();
            // The first listed card with any sticker whose Resource is IResolvable is taken,
            // provided NpcCandyBar can also cover its cost.
            if(stickers.Any(s => s.Resource is IResolvable) && game.NpcCandyBar.CandyCount >= c.CardCost.Cost)
            {
                card2 = c;
                break;
            }
        }
        // Whistle is considered only when no resolvable card was found.
        if (card2 == null && TryFindCardWithStickerEffect<StickerEffect_Whistle>(list, out card))
            return card;

        return card2;
    }

    /// <summary>
    /// Lavender needs FavBar.Fav above 0, Marigold needs leaf counter quantities across all areas
    /// of at least 3, and Snail needs at least 2. With 2 leaves, Snail passes and Marigold fails.
    /// Cards without these stickers always pass.
    /// </summary>
    bool MeetsRequirements(Card card, Game game)
    {
        int oppFav = game.FavBar.Fav;
        var lavenderDisjunctive = oppFav > 0;
        var marigoldDisjunctive = game.GetLeafCounterQuantities(Counter.AreaFlags.All) >= 3;

        var snailDisjunctive = game.GetLeafCounterQuantities(Counter.AreaFlags.All) >= 2;

        if (card.TryGetStickerByStickerEffectType<StickerEffect_Lavender>(out var _) && !lavenderDisjunctive)
            return false;

        if (card.TryGetStickerByStickerEffectType<StickerEffect_Marigold>(out var _) && !marigoldDisjunctive)
            return false;

        if (card.TryGetStickerByStickerEffectType<StickerEffect_Snail>(out var _) && !snailDisjunctive)
            return false;

        return true;
    }

    protected override bool TryGetOptionalDiscard(Game game, IEnumerable<Card> hand, int howManyMoreToDiscard, out Card optionalDiscard)
    {
        optionalDiscard = null;
        return false;
    }

    protected override Card GetMandatoryDiscard(Game game, IEnumerable<Card> hand)
    {
        var array = hand.OrderBy(c => c.CardCost.Cost).ToArray();
        // The discard priority is Dandelion, Rose, Tulip. If none match, the cheapest card is
        // used.
        if (TryGetCard<StickerEffect_Dandelion>(array, out Card card) || TryGetCard<StickerEffect_Rose>(array, out card) ||
            TryGetCard<StickerEffect_Tulip>(array, out card))
            return card;

        //otherwise first card is fine
        return array.FirstOrDefault();
    }

    public override CounterResource EvaluateCounterToRemove(Game game) => Char2_AIAgent.EvaluateCounterToRemove_Char2(game);
}
