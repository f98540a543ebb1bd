/*
 * Chooses moves for an AI opponent that leans on holdable, fish, bug and shield cards.
 * EvaluateCardToPlay filters the hand to affordable cards and returns the first match from a long
 * priority list. That list runs: an empty card when the opponent has a cat, candy cards,
 * hold-related cards, fish and bug cards, a filtered scan of resolvable cards, and finally a
 * stegosaur when the NPC is not ahead. Optional discards are never made, so every discard goes
 * through GetMandatoryDiscard. The static helpers for counter removal, favour estimates and
 * counter lookup keep no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class Char4V2_AIAgent : AIAgent
{
    /// <summary>
    /// Opens with a card when at least 3 candy are held and the candy covers base.GetHandCost for
    /// the hand; otherwise it takes candy.
    /// </summary>
    public override AIAgent.StartSelection EvaluateCardOrCandySelection(Game game, CardPile hand, int candyCount)
    {
        if (candyCount >= 3 && candyCount >= base.GetHandCost(hand))
        {
            return AIAgent.StartSelection.Card;
        }
        return AIAgent.StartSelection.Candy;
    }

    /// <summary>
    /// A queen bee wins outright when it is affordable and more than 3 bug counters are in the
    /// global area. It is not retried in the chain below, so with 3 or fewer bugs it is never
    /// returned here. Otherwise SugarGlider, ChocolateSlab, Cookie, then Cake are tried, and the
    /// first affordable one wins; Cake also needs the player's candy bar above candyCount + 1.
    /// </summary>
    public bool TryGetCandyCard(List<Card> cards, int candyCount, Game game, out Card c)
    {
        int bugCounters = game.GetCounterCountOfType<BugCounter>(Counter.AreaFlags.Global);

        if (TryFindCardWithStickerEffect<StickerEffect_QueenBee>(cards, out c) && c.CardCost.Cost <= candyCount && bugCounters > 3)
        {
            return true;
        }
        if (!TryFindCardWithStickerEffect<StickerEffect_SugarGlider>(cards, out c) || c.CardCost.Cost > candyCount)
        {
            if (!TryFindCardWithStickerEffect<StickerEffect_ChocolateSlab>(cards, out c) || c.CardCost.Cost > candyCount)
            {
                if (!TryFindCardWithStickerEffect<StickerEffect_Cookie>(cards, out c) || c.CardCost.Cost > candyCount)
                {
                    if (!TryFindCardWithStickerEffect<StickerEffect_Cake>(cards, out c) || c.CardCost.Cost > candyCount || game.PlayerCandyBar.CandyCount <= candyCount + 1)
                    {
                        return false;
                    }
                }
            }
        }
        return true; 
    }

    /// <summary>
    /// Always declines, leaving the hand untouched.
    /// </summary>
    protected override bool TryGetOptionalDiscard(Game game, IEnumerable<Card> hand, int howManyMoreToDiscard, out Card optionalDiscard)
    {
        optionalDiscard = null;
        return false;
    }

    /// <summary>
    /// FirstOrDefault yields null for an empty hand rather than throwing.
    /// </summary>
    protected override Card GetMandatoryDiscard(Game game, IEnumerable<Card> hand)
    {
        // There are no optional discards with this agent, so there will always be a mandatory discard
        return hand.FirstOrDefault();
    }

    public override CounterResource EvaluateCounterToRemove(Game game)
    {
        return EvaluateCounterToRemove_Char4(game);
    }

    /// <summary>
    /// Picks a counter to remove by strict priority and returns the first lookup that succeeds.
    /// Each TryGetCounter overwrites foundCounter, so the value returned belongs to the check that
    /// ended the chain.
    /// </summary>
    public static CounterResource EvaluateCounterToRemove_Char4(Game game)
    {
        List<Counter> opponentAreaCounters = game.GetCounters(Counter.AreaFlags.Opponent);
        List<Counter> globalCounters = game.GetCounters(Counter.AreaFlags.Global);
        List<Counter> playerAreaCounters = game.GetCounters(Counter.AreaFlags.Player);
        // Favour is adjusted before comparing: NPC favour loses the poison on its side and player
        // favour gains its potential. E.g. NPC 10 with poison 3 gives 7, and player 5 with
        // marigold 2 and dandelion 3 gives 19. The NPC is then not in the lead, so the stegosaur
        // is skipped.
        int npcFav = game.GetFav(false, false) - NpcFavDetrimentalEffects(opponentAreaCounters);
        int playerFav = game.GetFav(true, false) + PlayerFavPotential(playerAreaCounters);
        bool npcIsInLeadContext = npcFav > playerFav;
        CounterResource foundCounter;
        // && binds tighter than ||, so the stegosaur is tried only while the NPC leads. The first
        // dandelion check matches only a quantity of 1; a dandelion of any other quantity is
        // picked up later, after tulip.
        if (TryGetCounter<CatCounter>(opponentAreaCounters, out foundCounter) || npcIsInLeadContext && TryGetCounter<StegosaurCounter>(globalCounters, out foundCounter) || TryGetCounter<DandelionCounter>(playerAreaCounters, out foundCounter) && foundCounter.Quantity == 1 || TryGetCounter<PoisonCounter>(opponentAreaCounters, out foundCounter) || TryGetCounter<PigeonCounter>(playerAreaCounters, out foundCounter) || TryGetCounter<HenCounter>(playerAreaCounters, out foundCounter) || TryGetCounter<ChickenCounter>(playerAreaCounters, out foundCounter) || TryGetCounter<ChickenEggCounter>(playerAreaCounters, out foundCounter) || TryGetCounter<QuestCounter>(playerAreaCounters, out foundCounter) || TryGetCounter<TulipCounter>(playerAreaCounters, out foundCounter) || TryGetCounter<DandelionCounter>(playerAreaCounters, out foundCounter) || TryGetCounter<ParrotCounter>(playerAreaCounters, out foundCounter) || TryGetCounter<CowboyHatCounter>(globalCounters, out foundCounter) || TryGetCounter<WaterLilyCounter>(playerAreaCounters, out foundCounter) || TryGetCounter<SnakeCounter>(playerAreaCounters, out foundCounter) || TryGetCounter<PterodactylusCounter>(playerAreaCounters, out foundCounter) || TryGetCounter<MarigoldCounter>(playerAreaCounters, out foundCounter) || TryGetCounter<CandyTaxCounter>(globalCounters, out foundCounter) || TryGetCounter<FishCounter>(globalCounters, out foundCounter) || TryGetCounter<BugCounter>(globalCounters, out foundCounter))
        {
            return foundCounter;
        }
        // With no prioritised counter, the first player-area counter other than a baseball or
        // tennis ball is taken, then the first global counter other than a day counter. Null means
        // nothing was found.
        foreach (Counter item in playerAreaCounters)
        {
            if (!(item.CounterResource is BaseBallCounter) && !(item.CounterResource is TennisBallCounter))
            {
                foundCounter = item.CounterResource;
                return foundCounter;
            }
        }
        foreach (Counter item2 in globalCounters)
        {
            if (!(item2.CounterResource is DayCounter))
            {
                foundCounter = item2.CounterResource;
                return foundCounter;
            }
        }
        return null;
    }

    public override Card EvaluateCardToPlay(Game game, CardPile hand, int candyCount, int cardsPlayed, bool tryPlayInOrder)
    {
        // Every branch below picks only from these cards, whose cost fits the current candyCount.
        List<Card> list = hand.Cards.Where((Card c) => c.CardCost.Cost <= candyCount).ToList();
        Card card = null;

        if (list.Count == 0)
        {
            return card;
        }

        // Once 20 or more cards have been played, the agent chooses nothing more.
        if (cardsPlayed >= 20)
        {
            return null;
        }
        
        int favPlayer = game.GetFav(true, false);
        int favNpc = game.GetFav(false, false);
        // A tie counts as the NPC not leading, which lets the stegosaur fallback at the end fire.
        bool isNpcInLead = favPlayer < favNpc;
        Card emptyCard;
        if (game.GetCounterCountOfType<CatCounter>(Counter.AreaFlags.Opponent) > 0 && base.TryFindEmptyCard(list, out emptyCard))
        {
            return emptyCard;
        }

        if (TryGetCandyCard(list, candyCount, game, out var candyCard)){
            return candyCard;//play a candy card if one is available
        }

        // Candy floss is only wanted with more than 4 cards in the whole hand, and a cat is always
        // taken. Next comes a holdable card that ShouldHoldCard no longer wants held, then a
        // mouse.
        if((TryFindCardWithStickerEffect<StickerEffect_CandyFloss>(list, out var holdCard) && hand.Cards.Count() > 4) || TryFindCardWithStickerEffect<StickerEffect_Cat>(list, out holdCard) // if hand is large enough to play candy floss, or if you are able to play a cat
        || TryFindHoldableCardToPlay(list, out holdCard) || TryFindCardWithStickerEffect<StickerEffect_Mouse>(list, out holdCard))
        {
            return holdCard; // then holdable cards that no longer need holding, or a mouse card
        }

        int fishCount = game.GetCounterCountOfType<FishCounter>(Counter.AreaFlags.Global);// number of fish counters
        // The fishing rod needs 10 global fish counters and the otter 6; with 7 fish the rod is
        // skipped and an otter is played if one is held.
        if (fishCount >= 10 && TryFindCardWithStickerEffect<StickerEffect_FishingRod>(list, out var fishingRodCard))
        {
            return fishingRodCard;// play fishing rod if fish count is >= 10
        }


        if (fishCount >= 6 && TryFindCardWithStickerEffect<StickerEffect_Otter>(list, out var otterCard))
        {
            return otterCard;// play otter if fish count is >= 6
        }

        int bugCount = game.GetCounterCountOfType<BugCounter>(Counter.AreaFlags.Global);// get bugs quantity
        // Queen bee, lizard and frog are taken here with no bug count check. A praying mantis
        // needs 3 or more bugs, or its own bug, poop or ant nest sticker.
        if ((TryFindCardWithStickerEffect<StickerEffect_QueenBee>(list, out var bugCard)
        || TryFindCardWithStickerEffect<StickerEffect_Lizard>(list, out bugCard)
        || TryFindCardWithStickerEffect<StickerEffect_Frog>(list, out bugCard)
        || (TryFindCardWithStickerEffect<StickerEffect_PrayingMantis>(list, out bugCard) && (bugCount >= 3 || bugCard.HasStickerEffect<StickerEffect_Bug>() || bugCard.HasStickerEffect<StickerEffect_Poop>() || bugCard.HasStickerEffect<StickerEffect_AntNest>())))) // Get queen bee,lizard, praying mantis(only if bug condition applies) or frog
        {
            return bugCard;
        }

        for (int j = 0; j < list.Count; j++){

            Sticker[] stickers = list[j].GetAllStickers().ToArray();

            // Dragon, stegosaur, candy floss and holdable cards are left out of this scan;
            // stegosaur, candy floss and holdables are handled by their own branches.
            if (stickers.Any((Sticker s) => s.Resource is IResolvable)
                && !list[j].HasStickerEffect<StickerEffect_Dragon>()
                && !list[j].HasStickerEffect<StickerEffect_Stegosaur>()
                && !list[j].HasStickerEffect<StickerEffect_CandyFloss>()
                && !IsHoldableCard(list[j]))
            {//if there is a sticker in this card that is a resolvable

                // Skips a card when its condition is not met. Armadillo needs 3 shield counters
                // across all areas and pangolin needs 6. Cake needs the player's bar to be at
                // least candyCount + 1, and otter or dolphin needs 6 fish. A card whose every
                // sticker uses counters is skipped when no counters exist, and one whose every
                // sticker is fever when the player leads. Steal cards are skipped against an empty
                // player hand, and bug or fish users with under 3 of their counter.
                if((list[j].HasStickerEffect<StickerEffect_Armadillo>() && game.GetCounterCountOfType<ShieldCounter>(Counter.AreaFlags.All) < 3) 
                || (list[j].HasStickerEffect<StickerEffect_Pangolin>() && game.GetCounterCountOfType<ShieldCounter>(Counter.AreaFlags.All) < 6) 
                || (list[j].HasStickerEffect<StickerEffect_Cake>() && game.PlayerCandyBar.CandyCount < candyCount + 1) // no armadillo,cake,or pangolin cards without meeting the conditions
                || (fishCount < 6 && list[j].HasStickerEffect<StickerEffect_Otter>()) || (fishCount < 6 && list[j].HasStickerEffect<StickerEffect_Dolphin>()) // no otter, or dolphin cards unless meet fish count over 6
                || ((stickers.All((Sticker s) => s.Resource.Tags.Contains("usecounters")) && game.GetCounters(Counter.AreaFlags.All).Count <= 0) || (stickers.All((Sticker s) => s.Resource.Tags.Contains("fever")) && favPlayer > favNpc)) // no use counters cards unless counters are available, or fever card when player is in front
                || (stickers.Any((s) => s.Resource.Tags.Contains("steal") && !game.PlayerHand.Cards.Any())) // no steal cards, if player has no cards
                || (stickers.Any((s) => s.Resource.Tags.Contains("usebugs") && game.GetCounterCountOfType<BugCounter>(Counter.AreaFlags.Global) < 3)) // no bug-using cards with fewer than 3 bugs
                || (stickers.Any((s) => s.Resource.Tags.Contains("usefish") && game.GetCounterCountOfType<FishCounter>(Counter.AreaFlags.Global) < 3))) // no fish-using cards with fewer than 3 fish
                {
                    continue;
                }
                // A shooting star passes only when the FavBar reports the player in the lead;
                // other cards pass straight through.
                if(!list[j].HasStickerEffect<StickerEffect_ShootingStar>() || game.FavBar.IsPlayerInLead()){// no shooting star cards, unless the player is in the lead

                    // Uses the whole hand, not the affordable list. A card tagged discard is
                    // skipped when the hand has 2 or fewer cards and none carries discard effects.
                    if (hand.Cards.Count() <= 2 && !hand.Cards.Any((c) => c.HasDiscardEffects()) && stickers.Any((s) => s.Resource.Tags.Contains("discard"))) 
                    {// if the npc has 2 cards or less, none of them has discard effects, and this card would discard
                        continue;
                    }
                    if (game.NpcCandyBar.CandyCount >= list[j].CardCost.Cost) // if npc has enough candy for the card cost 
                    {
                        card = list[j];
                        break;//play card
                        
                    }

                }
            }
        }
        // The stegosaur is a last resort, played only when the scan found nothing and the NPC is
        // not strictly ahead.
        if (card == null && TryFindCardWithStickerEffect<StickerEffect_Stegosaur>(list, out var foundCard) && !isNpcInLead)
        {
            return foundCard;//play cards that are not good but are not all bad
        }
        return card;
    }
    /// <summary>
    /// Returns the first card in list order that is holdable and that ShouldHoldCard no longer
    /// wants held.
    /// </summary>
    public bool TryFindHoldableCardToPlay(List<Card> cards, out Card foundCard)
    {
        foreach (Card item in cards)
        {
            if (IsHoldableCard(item) && !ShouldHoldCard(item))
            {
                foundCard = item;
                return true;
            }
        }
        foundCard = null;
        return false;
    }

    public bool IsHoldableCard(Card card)
    {
        return card.GetStickers(null).Any((Card.StickerData s) => s.Sticker.Resource is IHoldable);
    }

    /// <summary>
    /// Reads the first sticker whose resource is IHoldable; the card is held while its
    /// IncrementCount is below 6. At 6 or more it becomes playable through
    /// TryFindHoldableCardToPlay. Non-holdable cards are never held.
    /// </summary>
    public bool ShouldHoldCard(Card card)
    {
        if (IsHoldableCard(card)){
            return ((card.GetStickers(null).FirstOrDefault((Card.StickerData s) => s.Sticker.Resource is IHoldable).Sticker.Resource as IHoldable).IncrementCount < 6);
        }

        return false;
    }

    /// <summary>
    /// The quantity of the first poison counter on the opponent side, or 0 when there is none.
    /// </summary>
    public static int NpcFavDetrimentalEffects(List<Counter> opponentAreaCounters)
    {
        if (opponentAreaCounters.Count <= 0)
        {
            return 0;
        }
        int fav = 0;
        Counter poison = opponentAreaCounters.FirstOrDefault((Counter c) => c.CounterResource is PoisonCounter);
        if (poison != null)
        {
            fav += poison.Quantity;
        }
        return fav;
    }

    /// <summary>
    /// Adds marigold and tulip quantities plus 12 once dandelions reach 3; e.g. tulip 4 with
    /// dandelion 2 gives only 4.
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
    /// Returns the resource of the first counter whose resource is a T. When nothing matches,
    /// counter stays null and the result is false.
    /// </summary>
    public static bool TryGetCounter<T>(List<Counter> counters, out CounterResource counter) where T : CounterResource
    {
        counter = null;
        Counter found = counters.FirstOrDefault((Counter c) => c.CounterResource is T);
        if (found != null)
        {
            counter = found.CounterResource;
        }
        return found != null;
    }
}
