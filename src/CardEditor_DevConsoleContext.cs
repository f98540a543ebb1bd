/*
 * Dev console commands for the card editor held in Base: they add random cards (optionally with
 * stickers) to its hand and deck view, fill or clear the sticker book, copy the last card, and
 * clear or trim the hand. Every command casts Base to CardEditor, so this context only works when
 * bound to a CardEditor.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class CardEditor_DevConsoleContext: DevConsoleContext
{
    public void AddCard()
    {
        var toAdd = Enumerable.Empty<(string, Sticker.Effect)>();
        var card = CardFactory.Create(GameDb.CardBaseRepository.GetRandomCardBaseId(), toAdd);
        ((CardEditor)Base).Hand.AddCard(card);
        if(((CardEditor)Base).IsDeckViewInitialized){
            ((CardEditor)Base).AddCardsToDeckView(new List<Card>(){card});
        }
    }

    public void AddCard(string stickerIDs)
    {
        // Each space-separated ID becomes a sticker paired with Effect.None, so "a b" gives ("a",
        // None) and ("b", None); doubled spaces yield empty IDs that are passed on as well.
        var toAdd = stickerIDs.Split(" ").Select(s => (s, Sticker.Effect.None));
        var card = CardFactory.Create(GameDb.CardBaseRepository.GetRandomCardBaseId(), toAdd);
        ((CardEditor)Base).Hand.AddCard(card);
        if(((CardEditor)Base).IsDeckViewInitialized){
            ((CardEditor)Base).AddCardsToDeckView(new List<Card>(){card});
        }
    }

    public void AddSticker(string stickerIDs){
        var toAdd = stickerIDs.Split(" ");
        foreach(var stickerID in toAdd){
            ((CardEditor)Base).StickerBook.AddSticker(stickerID, Sticker.Effect.None);
        }
    }

    /// <summary>
    /// The integer is cast straight to Sticker.Effect, so it is the enum's numeric value.
    /// </summary>
    public void AddSticker(string stickerIDs, int effect){
        var toAdd = stickerIDs.Split(" ");
        foreach(var stickerID in toAdd){
            ((CardEditor)Base).StickerBook.AddSticker(stickerID, (Sticker.Effect)effect);
        }
    }

    public void CopyCard()
    {
        // Last() throws InvalidOperationException when the hand has no cards.
        var toCopy = ((CardEditor)Base).Hand.Cards.Last();
        var toAdd = CardFactory.CreateCopy(toCopy, true);
        toAdd.SetEditMode(false);
        ((CardEditor)Base).Hand.AddCard(toAdd);
        toAdd.Visible = true;
    }

    public void ClearAll(){
        ClearStickerBook();
        ClearCards();
    }

    public void ClearStickerBook(){
        ((CardEditor)Base).StickerBook.ClearAllStickers();
    }

    public void ClearCards(){
        ((CardEditor)Base).Hand.Clear();
    }

    public void RemoveCards(int amount){
        // The snapshot list keeps indices stable while cards are removed from the hand.
        var cards = ((CardEditor)Base).Hand.Cards.ToList();
        if(cards == null){
            return;
        }

        // Removes up to amount cards from the end: with 5 cards and amount 2, i runs 4 then 3; an
        // amount above the count stops at index 0.
        for(var i = cards.Count() - 1; i >= cards.Count() - amount && i >= 0; i--){
            var card = cards[i];
            ((CardEditor)Base).Hand.RemoveCard(card);
        }
    }
}
