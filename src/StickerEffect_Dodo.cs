/*
 * Optionally draws extra cards, then runs the end-of-turn step of every hold sticker on the
 * owner's hand cards and on the played card itself. For the player, the hand includes the play
 * queue. This advances eggs and other held effects ahead of the turn's end.
 */
using Godot;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class StickerEffect_Dodo : StickerEffectResource, IResolvable
{
	protected int AdvanceHowMuch => Int32.Parse(Data.Parameters[0]);
	protected int HowManyCards => Int32.Parse(Data.Parameters[1]);
		
	public override string GetDescription(int quantity) {
		if (quantity <= 1) {
			return Utu.Tr("STICKER_DODO", AdvanceHowMuch);
		}
		// Copies beyond the first add draws: quantity 3 with HowManyCards 2 shows and draws 4
		// cards.
		return Utu.Tr("STICKER_DODO_MULTIPLE", AdvanceHowMuch, (quantity - 1) * HowManyCards);
	}
	
	public override string[] GetKeywords(int quantity) => new string[] {"hold"};

	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, System.Int32 quantity, Card card)
	{
		if (quantity > 1) {
			yield return game.DrawCards(isPlayer, HowManyCards * (quantity - 1));
		}
		
		var cardsInHand = isPlayer ? game.GetPlayerHandAndPlayQueueCards().ToList() : game.NPCHand.Cards.ToList();
		// The played card is appended so that its own hold stickers advance even when it is not in
		// the hand list.
		cardsInHand.Add(card);
		
		foreach (var c in cardsInHand)
		{
			// The hand is looked up again for each card instead of relying on the list built
			// above. The played card is always processed.
			if (!CardIsStillValid(game, isPlayer, c) && c != card) {
				continue;
			}
			// A hold sticker is one with an end-turn step that lists "hold" among its keywords at
			// quantity 1.
			var holdStickers = c.GetAllStickers().Where(s => s.Resource is IOnStickerEndTurnResolvable && s.Resource.GetKeywords(1).Contains("hold"));
			foreach (var s in holdStickers)
			{
				var sticker = s.Resource as IOnStickerEndTurnResolvable;
				yield return sticker.OnStickerEndTurnResolvable_Resolve(game, isPlayer, s.GetQuantity, c);
			}
		}
	}

	private bool CardIsStillValid(Game game, bool isPlayer, Card c) {
		return (isPlayer ? game.GetPlayerHandAndPlayQueueCards() : game.NPCHand.Cards).Contains(c);
	}
}
