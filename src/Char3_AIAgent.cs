/*
 * Chooses moves for an AI opponent: whether to open with a card or candy, which cards to discard,
 * which counter to remove and which card to play. EvaluateCardToPlay filters the hand to
 * affordable cards and then walks a fixed priority. An empty card comes first when the opponent
 * has a cat, then a dragon or an on-remove card played with it, then a candy card from
 * TryGetCandyCard. Last comes the first resolvable card that passes a few skip rules. Dragon cards
 * are kept back when discarding and are played only through ShouldPlayDragon.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class Char3_AIAgent : AIAgent
{
    /// <summary>
    /// Opens with a card only when at least 3 candy are held and that also covers the costliest
    /// card in hand; e.g. 4 candy with a 5-cost card in hand picks Candy.
    /// </summary>
    public override AIAgent.StartSelection EvaluateCardOrCandySelection(Game game, CardPile hand, int candyCount)
    {
        if (candyCount >= 3 && candyCount >= base.GetHightestCardCost(hand))
        {
            return AIAgent.StartSelection.Card;
        }
        return AIAgent.StartSelection.Candy;
    }

    /// <summary>
    /// Tries candy cards in a fixed order: SugarGlider, ChocolateSlab, Cookie, QueenBee, then Cake.
    /// It returns true for the first one found that costs no more than candyCount. Cake also needs
    /// the player's candy bar above candyCount + 1: with candyCount 4, a player bar of 5 skips it
    /// and a bar of 6 allows it.
    /// </summary>
    public bool TryGetCandyCard(List<Card> cards, int candyCount, Game game, out Card c)
    {
        if (!TryFindCardWithStickerEffect<StickerEffect_SugarGlider>(cards, out c) || c.CardCost.Cost > candyCount)
            if (!TryFindCardWithStickerEffect<StickerEffect_ChocolateSlab>(cards, out c) || c.CardCost.Cost > candyCount)
                if (!TryFindCardWithStickerEffect<StickerEffect_Cookie>(cards, out c) || c.CardCost.Cost > candyCount)
                    if (!TryFindCardWithStickerEffect<StickerEffect_QueenBee>(cards, out c) || c.CardCost.Cost > candyCount)
                        if (!TryFindCardWithStickerEffect<StickerEffect_Cake>(cards, out c) || c.CardCost.Cost > candyCount || game.PlayerCandyBar.CandyCount <= candyCount + 1)
                            return false;
        return true;
    }

    /// <summary>
    /// Discards the first card without a dragon sticker, and falls back to the first card overall
    /// only when every card has one.
    /// </summary>
    protected override Card GetMandatoryDiscard(Game game, IEnumerable<Card> hand)
    {
        IEnumerable<Card> dragonIgnorance = hand.Where(x => { return !x.HasStickerEffect<StickerEffect_Dragon>(); }); //Prefer keeping dragon cards

        if (dragonIgnorance.Count() > 0)
        {
            return dragonIgnorance.First();
        }

        return hand.First();//No options but discard this card
    }

    /// <summary>
    /// Any dragon in the hand blocks optional discarding entirely. Otherwise the first card is
    /// discarded each time, whatever howManyMoreToDiscard says. An empty hand yields false with a
    /// null card.
    /// </summary>
    protected override bool TryGetOptionalDiscard(Game game, IEnumerable<Card> hand, int howManyMoreToDiscard, out Card optionalDiscard)
    {
        if (hand.Count() == 0){
            optionalDiscard = null;//No cards to discard
            return false;
        }
        else // if there is some cards to discard
        {
            if (hand.Count(x => x.HasStickerEffect<StickerEffect_Dragon>()) > 0)// check if there any dragon cards with sticker
            {
                optionalDiscard = null; //No discard if is dragon
                return false;
            }
            else 
            {
                optionalDiscard = hand.First();//no dragons, discard first card
                return true;
            }
        }
        
    }

    /// <summary>
    /// Counter removal is handed to Char4_AIAgent's static chooser, so this agent keeps no removal
    /// rules of its own.
    /// </summary>
    public override CounterResource EvaluateCounterToRemove(Game game)
    {
        return Char4_AIAgent.EvaluateCounterToRemove_Char4(game);
    }

    public override Card EvaluateCardToPlay(Game game, CardPile hand, int candyCount, int cardsPlayed, bool tryPlayInOrder)
    {
        // Every branch below picks only from these cards, whose cost fits the current candyCount.
        List<Card> list = hand.Cards.Where((Card c) => c.CardCost.Cost <= candyCount).ToList<Card>();
        Card result = null;

        if (list.Count == 0)
        {
            return null;
        }

        // Once 20 or more cards have been played, the agent chooses nothing, however many cards
        // are still affordable.
        if (cardsPlayed >= 20)
        {
            return null;
        }

        int playerFav = game.GetFav(true, false);
        int npcFav = game.GetFav(false, false);

        Card emptyCard;
        Card dragonCard;
        // With a cat counter in the opponent area, an empty card is played ahead of everything
        // else.
        if (game.GetCounterCountOfType<CatCounter>(Counter.AreaFlags.Opponent) > 0 && TryFindEmptyCard(list, out emptyCard))
        {
            return emptyCard;
        }
        // When the dragon conditions hold, an affordable card with the on-remove keyword is
        // preferred, and the dragon is returned only if no such card exists.
        if (ShouldPlayDragon(game, list, candyCount, out dragonCard)){
            Card onRemoveCard;
            if (ShouldPlayOnRemoveCounter(game, list, candyCount, out onRemoveCard))
            {
                return onRemoveCard;
            }
            return dragonCard;
        }
        Card candyCard;
        if (TryGetCandyCard(list, candyCount, game, out candyCard)){
            return candyCard;//play a candy card if one is available
        }
        // Fallback: the first affordable card with a resolvable (on play) sticker that survives
        // the skip rules below; if none does, null is returned.
        foreach (Card card in list) // for every card in hand
        {
            Sticker[] stickers = card.GetAllStickers().ToArray();
            if (stickers.Any((Sticker s) => s.Resource is IResolvable)) // if the sticker has "on play" effects
            {
                // Crocodile is held until at least 4 counters sit across all areas, not counting
                // baseball or tennis ball counters.
                if (card.HasStickerEffect<StickerEffect_Crocodile>() && game.GetCounters(Counter.AreaFlags.All).Where(c => !(c.CounterResource is BaseBallCounter) && !(c.CounterResource is TennisBallCounter)).Count() < 4)
                {
                    continue;
                }

                // Dragons are played only through ShouldPlayDragon, never from this loop.
                if (card.HasStickerEffect<StickerEffect_Dragon>())
                {
                    continue;
                }

                // Counts the whole hand, not just the affordable list.
                if (hand.Cards.Count() <= 2 && !hand.Cards.Any((c) => c.HasDiscardEffects()) && stickers.Any((s) => s.Resource.Tags.Contains("discard"))) 
                {// if the npc has 2 cards or less, none of them has discard effects, and this card would discard
                    continue;
                }

                // Checks the NPC's own candy bar on top of the candyCount filter already applied
                // to list.
                if (game.NpcCandyBar.CandyCount >= card.CardCost.Cost) // play card from hand
                {
                    result = card;
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Needs a dragon card that is affordable and player favour at least equal to the NPC's. It
    /// also needs 2 or more counters in the player and global areas, or player favour of 2 or more.
    /// E.g. favour 3 to 3 with no counters passes, while player 1, NPC 0 with one counter fails.
    /// </summary>
    private bool ShouldPlayDragon(Game game, List<Card> cards, int candyCount, out Card card)
    {
        int playerFav = game.GetFav(true, false);
        int npcFav = game.GetFav(false, false);
        card = null;
        if (TryFindCardWithStickerEffect<StickerEffect_Dragon>(cards, out var foundCard) && (game.GetCounters(Counter.AreaFlags.Player | Counter.AreaFlags.Global).Count >= 2 || playerFav >= 2) && playerFav >= npcFav && candyCount >= foundCard.CardCost.Cost)
        {
            card = foundCard;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Estimates favour the player could still gain: marigold quantity plus tulip quantity, plus a
    /// flat 12 once a dandelion counter reaches 3. Only the first counter of each type is counted;
    /// e.g. marigold 2, tulip 1 and dandelion 3 give 15.
    /// </summary>
    public static int PlayerFavPotential(List<Counter> playerCounters)
    {
        if (playerCounters.Count <= 0)
        {
            return 0;
        }
        int fav = 0;
        Counter marigold = playerCounters.FirstOrDefault((Counter c) => c.CounterResource is MarigoldCounter);
        if (marigold != null)
        {
            fav += marigold.Quantity;
        }
        Counter tulip = playerCounters.FirstOrDefault((Counter c) => c.CounterResource is TulipCounter);
        if (tulip != null)
        {
            fav += tulip.Quantity;
        }
        Counter dandelion = playerCounters.FirstOrDefault((Counter c) => c.CounterResource is DandelionCounter);
        if (dandelion != null && dandelion.Quantity >= 3)
        {
            fav += 12;
        }
        return fav;
    }

    /// <summary>
    /// Returns the card TryFindCardWithKeyword finds for the keyword "on remove", provided it is
    /// affordable.
    /// </summary>
    private bool ShouldPlayOnRemoveCounter(Game game, List<Card> cards, int candyCount, out Card card)
    {
        int playerFav = game.GetFav(true, false);
        int npcFav = game.GetFav(false, false);
        card = null;
        if (TryFindCardWithKeyword("on remove", cards, out var foundCard) && candyCount >= foundCard.CardCost.Cost)
        {
            card = foundCard;
            return true;
        }
        return false;
    }
}
