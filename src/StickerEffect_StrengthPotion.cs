/*
 * After the card's results, the owner gains extra stars equal to BoostPercentage × quantity
 * percent of the stars the card gained.
 */
using Godot;
using System.Collections;
using System.Collections.Generic;

public class StickerEffect_StrengthPotion : StickerEffectResource, ICardResultResolvable
{
    protected int BoostPercentage => int.Parse(Data.Parameters[0]);
    public override int CandyCost { get { return 0; } }
    public override string GetDescription(int quantity)
	{
        return Utu.Tr("STICKER_GENERIC_BOOST", "[icon=star]", BoostPercentage * quantity);
	}
	public override string[] GetKeywords(int quantity)
	{
		return new string[] {"boost"};
	}

    public IEnumerator CardResult_Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var starGain = card.GetCardResults(game, isPlayer).StarsGained;
        // A card that gained no stars, or lost them, gets no boost.
        if(starGain <= 0) { yield break; }
        // The cast truncates. At 25% with 2 copies on 10 stars, 0.5 × 10 gives 5, while 25% of 3
        // stars gives 0.
        int extraStarGain = (int)((BoostPercentage * quantity / 100f) * starGain);

        yield return game.AddFav(extraStarGain, isPlayer, false, false);
    }
}
