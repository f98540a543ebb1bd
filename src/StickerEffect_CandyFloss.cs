/*
 * Gives the caster two stars for each card in hand, up to a cap; each extra copy adds one star per
 * card and raises the cap by half the base cap.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;


public class StickerEffect_CandyFloss : StickerEffectResource, IResolvable
{
    private int GainHowManyStarsForEachCardInHand => 2;
    private int UpToHowManyStars => 10;

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_CANDYFLOSS", GetGainHowManyStarsPerCardInHand(quantity), GetUpToHowManyStars(quantity));
    }

    private int GetUpToHowManyStars(int quantity)
    {
        // The base cap is 10, and each copy past the first adds 5: two copies give 15.
        return UpToHowManyStars + UpToHowManyStars / 2 * (quantity - 1);
    }
    private int GetGainHowManyStarsPerCardInHand(int quantity)
    {
        return GainHowManyStarsForEachCardInHand + (quantity - 1);
    }

    public override string[] GetKeywords(int quantity)
    {
        return Array.Empty<string>();
    }

    public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // The player's count also includes cards waiting in the play queue; the NPC's count uses
        // only its hand.
        var cardsInHandCount = isPlayer ? game.GetPlayerHandAndPlayQueueCards().Count() : game.NPCHand.Cards.Count();
        // With two copies there are 3 stars per card and a cap of 15, so 4 cards give 12 stars and
        // 6 cards are capped at 15.
        var favGained = Mathf.Min(GetUpToHowManyStars(quantity), cardsInHandCount * GetGainHowManyStarsPerCardInHand(quantity));

        yield return game.AddFav(favGained, isPlayer);
    }

}
