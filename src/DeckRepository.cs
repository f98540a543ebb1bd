/*
 * Builds decks from CSV rows that each describe one card, grouping the cards by deck id, and finds
 * the cards whose stickers are all usable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Godot;
using Array = Godot.Collections.Array;

public class DeckRepository : CSVReader
{
    private readonly Dictionary<StringName, DeckData> _decks;
    
    public DeckRepository()
    {
        _decks = new Dictionary<StringName, DeckData>();
    }

    public DeckData GetDeck(StringName id)
    {
        return _decks[id];
    }

    /// <summary>
    /// Lazily yields cards from decks whose Week is at most week that carry exactly stickerCount
    /// stickers, each enabled and not locked in the sticker repository. A single failing sticker
    /// excludes the card.
    /// </summary>
    public IEnumerable<CardData> GetAllCardsWithUnlockedStickersOnly(int stickerCount, int week)
    {
        foreach (var cardData in _decks.Values.Where(d => d.Week <= week).SelectMany(d => d.Cards))
        {
            if (cardData.Stickers.Length == stickerCount)
            {
                var cardIncluded = true;
                foreach (var sticker in cardData.Stickers)
                {
                    if (!GameDb.StickerRepository.IsStickerEnabled(sticker.Item1))
                    {
                        cardIncluded = false;
                        break;
                    }
                    if(GameDb.StickerRepository.GetSticker(sticker.Item1).IsLocked())
                    {
                        cardIncluded = false;
                        break;
                    }
                }

                if(cardIncluded)
                    yield return cardData;
            }
        }
    }
    
    protected override void Initialize()
    {
        _decks.Clear();
    }

    protected override void ReadLine(string[] line)
    {
        // Rows with fewer than three cells are logged and skipped.
        if (line.Length < 3)
        {
            GD.Print("DeckRepository: invalid line '" + string.Join(",", line) + "'");
            return;
        }

        var id = line[0];
        // A non-numeric week throws, and ReadFile then stops reading the rest of the file.
        var week = int.Parse(line[1]);
        var card = line[2];
        var stickers = new List<(string, Sticker.Effect)>();
        
        // List: [Id, (Effect), (Id, Effect), (Id, Effect)...]
        for (var i = 3; i < line.Length; i++)
        {
            if (line.TryGetValue(i, out var data))
            {
                // Spaces are removed first, so "Star (Gold)" becomes "Star(Gold)" and then sticker
                // "Star" with the Gold effect. A cell with no known suffix keeps the effect None,
                // and only the first suffix that matches, in this order, is stripped.
                data = data.Replace(" ", String.Empty);
                if (data.Contains("(Holo)"))
                {
                    data = data.Replace("(Holo)", string.Empty);
                    stickers.Add(new(data, Sticker.Effect.Holographic));
                }
                else if (data.Contains("(Gold)"))
                {
                    data = data.Replace("(Gold)", string.Empty);
                    stickers.Add(new(data, Sticker.Effect.Gold));
                }
                else if (data.Contains("(Disposable)"))
                {
                    data = data.Replace("(Disposable)", string.Empty);
                    stickers.Add(new(data, Sticker.Effect.Disposable));
                }
                else if (data.Contains("(Worn)"))
                {
                    data = data.Replace("(Worn)", string.Empty);
                    stickers.Add(new(data, Sticker.Effect.Worn));
                }
                else
                {
                    stickers.Add(new(data, Sticker.Effect.None));
                }
            }
        }

        // The first row for an id creates the deck and fixes its week. Later rows with the same id
        // only add cards, and their week column is ignored.
        if (!_decks.ContainsKey(id))
            _decks.Add(id, new DeckData()
            {
                Id = id, 
                Week = week, 
                Cards = new List<CardData>()
            });
        
        _decks[id].Cards.Add(new CardData(card, stickers.ToArray()));
    }
}
