/*
 * Builds Card nodes from card base scenes found through the shared card base repository. Create
 * instantiates a base, gives it a new GUID, strips its stickers and adds the requested ones.
 * CreateCopy rebuilds another card's stickers, transforms, resource values and sticker labels onto
 * a fresh instance of the same base. Both keep AllowRefreshing false while stickers are added,
 * turn it on for one explicit refresh, and turn it off again before returning.
 */
using Godot;
using System;
using System.Collections.Generic;
using static Sticker;

public class CardFactory
{
  public static Card Create(string cardBaseId, IEnumerable<(string, Effect)> stickers, bool isOwnedByPlayer = true)
  {    
    return Create(GameDb.CardBaseRepository.GetScene(cardBaseId), stickers, isOwnedByPlayer);
  }

  static Card Create(PackedScene scene, IEnumerable<(string, Effect)> stickers, bool isOwnedByPlayer)
  {
    var card = scene.Instantiate<Card>();
    card.UniqueId = Guid.NewGuid().ToString();
    // Clears any stickers the scene itself carries, so only the passed ones remain.
    card.RemoveAllStickers();
    card.AllowRefreshing = false;
        
    foreach ((string id, Effect effect) in stickers)
    {
      card.AddSticker(id, effect, isOwnedByPlayer);
    }
    // Refreshing is allowed only for this explicit pass, after all stickers are in place.
    card.AllowRefreshing = true;
    card.RefreshCardEffects();
    card.ReorderStickersForVisibility();
    card.SetEditMode(false);
    card.AllowRefreshing = false;

    return card;
  }

  public static Card CreateCopy(Card card, bool isOwnedByPlayer = true)
  {
    // The base is found by matching the source card's scene path, so the source must be an
    // instance of a base listed in the repository.
    var cardBaseId = GameDb.CardBaseRepository.GetCardBaseId(card.SceneFilePath);
    var scene = GameDb.CardBaseRepository.GetScene(cardBaseId);
    var newCard = scene.Instantiate<Card>();
    newCard.UniqueId = Guid.NewGuid().ToString();
    // Priority stays locked while the labels are recreated with the source's priorities, and is
    // unlocked just before the refresh.
    newCard.EffectsContainer.LockPriority = true;
    newCard.RemoveAllStickers();
    NodeExtensions.SetNodeDataWithoutParenting(newCard.StickersContainer, NodeExtensions.CreateNodeData(card.StickersContainer));

    newCard.AllowRefreshing = false;
    foreach (Sticker nsticker in card.GetAllStickers())
    {
      var newSticker = newCard.AddSticker(nsticker.StickerId, nsticker.StickerEffect, isOwnedByPlayer, nsticker.Position, nsticker.Rotation);
      newSticker.PivotOffset = nsticker.PivotOffset;
      newSticker.Resource.CopyValuesFrom(nsticker.Resource);
    }

    foreach (StickerEffect stickerEffect in card.GetStickerEffects())
    {
      newCard
        .CreateStickerLabel(stickerEffect.Position, stickerEffect.Size, stickerEffect.Priority)
        .Initialize(stickerEffect);
    }
    newCard.AllowRefreshing = true;
    newCard.EffectsContainer.LockPriority = false;
    newCard.RefreshCardEffects();
    newCard.SetEditMode(false);
    newCard.EffectsContainer.Update();
    newCard.AllowRefreshing = false;
    return newCard;
  }

  public static Card CreateCardBase()
  {
    // A random base with no stickers.
    return Create(GameDb.CardBaseRepository.GetRandomCardBaseId(), Array.Empty<(string, Sticker.Effect)>(), true);
  }
}
