/*
 * Pulls random cards that carry a wormhole sticker out of the resolving side's draw pile and draws
 * them with an animation. It takes up to the parameter times quantity cards, never the same card
 * twice. If no such card is in the pile, it returns without animating.
 */
using Godot;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class StickerEffect_Wormhole : StickerEffectResource, IResolvable
{
    protected int DrawHowManyCards => int.Parse(Data.Parameters[0]);


	public override string GetDescription(int quantity)
	{
        return Utu.Tr("STICKER_WORMHOLE", GetDrawHowManyCards(quantity));
    }

	private int GetDrawHowManyCards(int quantity)
	{
		return quantity * DrawHowManyCards;
	}

	public override string GetStickerIconLabel(int quantity)
	{
		return TextIcon.Wormhole(60);
	}

	public override string[] GetKeywords(int quantity)
	{
		return new string[] { };
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// Each position and the Hand node are picked per side and passed unchanged to the draw
		// animation.
		var handGlobalPos = isPlayer ? game.PlayerDraw.GlobalPosition : game.NPCDraw.GlobalPosition;
		var discardGlobalPos = isPlayer ? game.PlayerDrawCardPoint.GlobalPosition : game.OpponentDrawCardPoint.GlobalPosition;
        var discardCardPoint = isPlayer ? game.PlayerDrawCardPoint.GetChild<Hand>(0) : game.OpponentDrawCardPoint.GetChild<Hand>(0);
		var deck = isPlayer ? game.PlayerDraw : game.NPCDraw;
		// The candidates are gathered once, before any card is removed from the deck.
		var cardsWithEffect = deck.Cards.Where(x => x.HasStickerEffect<StickerEffect_Wormhole>()).ToList();
		var cardsDrawn = new List<Card>();

		if (cardsWithEffect.Count == 0) yield break;
		// The loop always runs the full count but stops adding once candidates run out. With 2
		// candidates and 3 draws, 2 cards are drawn.
		for (int i = 0; i < DrawHowManyCards * quantity; i++)
		{
			if (cardsWithEffect.Count > 0)
			{
				var randIndex = RunInfo.RNG.RandiRange(0, cardsWithEffect.Count - 1);
				var card2 = cardsWithEffect[randIndex];
				// Removing the card from both the deck and the candidate list keeps it from being
				// picked again.
				deck.RemoveCard(card2);
				cardsDrawn.Add(card2);
                cardsWithEffect.RemoveAt(randIndex);
			}
		}
        // The drawn cards have already left the deck before this animated draw runs.
        yield return game.DrawCardsWithAnimation(cardsDrawn, isPlayer, true, handGlobalPos, discardGlobalPos, discardCardPoint, false);
    }
}
