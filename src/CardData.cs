/*
 * An immutable pair of a card base id and its sticker id/effect pairs. The constructor throws
 * ArgumentNullException if either is null.
 */
using Godot;
using System;
using static Sticker;

public class CardData
{
  public string CardBaseId { get; }
  public (string, Effect)[]? Stickers { get; }

  public CardData(string cardBaseId, (string, Effect)[] stickerIds)
  {
    this.CardBaseId = cardBaseId ?? throw new ArgumentNullException(nameof(cardBaseId));
    this.Stickers = stickerIds ?? throw new ArgumentNullException(nameof(stickerIds));
  }
}
