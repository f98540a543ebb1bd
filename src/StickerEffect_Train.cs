using Godot;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// When played, replays the on-draw effects of the owner's cards. For the player this covers the
/// hand and play queue, and for the NPC only the hand. When there is more than one copy, it then
/// grants stars per replayed card.
/// </summary>
public class StickerEffect_Train : StickerEffectResource, IResolvable
{
	public override string GetDescription(int quantity)
	{
		if (quantity <= 1)
		{
            return Utu.Tr("STICKER_TRAIN");
        }
		
		return Utu.Tr("STICKER_TRAIN_MULTIPLE", quantity);
	}

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "on draw" };
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// Copied to an array so the loop walks a fixed list while cards are removed and re-added.
		Card[] cards = isPlayer ? game.GetPlayerHandAndPlayQueueCards().ToArray() : game.NPCHand.Cards.ToArray();
		var hand = isPlayer ? game.PlayerHand : game.NPCHand;
		int cardsActivated = 0;
		foreach (var c in cards)
		{
			// Cards with no on-draw sticker are skipped.
			if (!c.GetStickers().Any(s => s.Sticker.Resource is IOnDrawResolvable)) { continue; }
			// Membership is re-read for each card, so a card that has left the hand or queue since
			// the snapshot is skipped.
			if (!CardIsStillValid(game, isPlayer, c)) { continue; }
			// Replaying a queued card clears the player's whole play queue first.
			if (isPlayer && game.IsCardInPlayQueue(c))
			{
				game.ClearPlayCardQueue();
			}
			// The card is taken out of the hand while its draw effects play, then put back.
			hand.RemoveCard(c);
			yield return game.PlayCard(c, isPlayer, Card.PlayCardMode.DrawEffectsOnly);
			hand.AddCard(c);
			cardsActivated++;
		}
		// A single copy gives no stars. With 2 copies and 3 cards replayed, the owner gains 6.
		if(quantity > 1)
		{
			yield return game.AddFav(cardsActivated * quantity, isPlayer, false, false);
		}
	}

	/// <summary>
	/// True when the card is still among the owner's hand cards, or the player's hand and queue.
	/// </summary>
	private bool CardIsStillValid(Game game, bool isPlayer, Card c)
	{
		return (isPlayer ? game.GetPlayerHandAndPlayQueueCards() : game.NPCHand.Cards).Contains(c);
	}
}
