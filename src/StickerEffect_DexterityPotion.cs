/*
 * Draws extra cards when a card's results come in. The number drawn is a percentage of the cards
 * that card gained, and the percentage grows linearly with sticker quantity.
 */
using System;

public class StickerEffect_DexterityPotion : StickerEffectResource, ICardResultResolvable
{
	protected int BoostPercentage => Int32.Parse(Data.Parameters[0]);
	public override int CandyCost => 0;
	public override string GetDescription(int quantity) => Utu.Tr("STICKER_GENERIC_BOOST", TextIcon.Card(30), BoostPercentage * quantity);
	public override string[] GetKeywords(int quantity) => new string[] { "boost" };

	public System.Collections.IEnumerator CardResult_Resolve(Game game, bool isPlayer, System.Int32 quantity, Card card)
	{
		var cardEffectsGained = card.GetCardResults(game, isPlayer).CardsGained;
		// Nothing is drawn when the card gained zero cards or a negative count.
		if (cardEffectsGained <= 0)
			yield break;

		var boostPercentage = BoostPercentage * quantity;
		// The float product is truncated toward zero: 50% at quantity 1 with 3 cards gained gives
		// 1.5, so 1 card is drawn.
		var boostedTimesCardWasPlayed = ((int)((boostPercentage / 100f) * cardEffectsGained));
		yield return game.DrawCards(isPlayer, boostedTimesCardWasPlayed);
	}
}
