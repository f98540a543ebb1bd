/*
 * After the card's results are known, boosts the fever and stars that the card gained by a
 * percentage. The percentage is the first parameter times quantity.
 */
using Godot;
using System.Collections;

public partial class StickerEffect_WarHorn : StickerEffectResource, ICardResultResolvable
{
	protected int BoostPercentage => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity)
	{
        return Utu.Tr("STICKER_WARHORN", BoostPercentage * quantity, TextIcon.Star(30));
    }
	
	public override string[] GetKeywords(int quantity)
	{
		return new string[] { "boost" };
	}

	public IEnumerator CardResult_Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// Each boost runs only when its own gain is positive, so a card that gained only stars
		// adds no fever.
		if (card.GetCardResults(game, isPlayer).FeverGained > 0)
		{
			// With 25% and quantity 2, a 30 fever gain gives 50 / 100 * 30 = 15. The int cast
			// truncates, so small gains can boost by zero.
			var totalFever = (int)(BoostPercentage * quantity / 100.0f * card.GetCardResults(game, isPlayer).FeverGained);
			yield return game.FeverBar.AddFever(totalFever, isPlayer ? FeverBar.FeverSource.Player : FeverBar.FeverSource.Opponent);
        }
		if (card.GetCardResults(game, isPlayer).StarsGained > 0)
		{
			var totalStars = (int)(BoostPercentage * quantity / 100.0f * card.GetCardResults(game, isPlayer).StarsGained);
            yield return game.AddFav(totalStars, isPlayer);
        }
    }
}
