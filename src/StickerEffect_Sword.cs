using Godot;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// After the card's results, the owner gains extra stars equal to BoostPercentage × quantity
/// percent of the card's star gain.
/// </summary>
public class StickerEffect_Sword : StickerEffectResource, ICardResultResolvable
{
    protected int BoostPercentage => int.Parse(Data.Parameters[0]);
    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_GENERIC_BOOST", TextIcon.Star(30), BoostPercentage * quantity);
    }

    public override string[] GetKeywords(int quantity)
	{
		return new string[] {"boost"};
	}

    public IEnumerator CardResult_Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var starGain = card.GetCardResults(game, isPlayer).StarsGained;
        if (starGain <= 0) { yield break; }
        // The cast truncates. At 10% with one copy on 15 stars, 1.5 becomes 1, and any star loss
        // is skipped above.
        int extraStarGain = (int)((BoostPercentage * quantity / 100f) * starGain);
        yield return game.AddFav(extraStarGain, isPlayer, false, false);
    }
}
