/*
 * Grants stars and fever, both scaled by quantity, but only while the fever multiplier is below
 * the threshold given as the first parameter.
 */
using Godot;
using System.Collections;

public partial class StickerEffect_UFO : StickerEffectResource, IResolvable
{
    private int FeverMultiplierThreshold => int.Parse(Data.Parameters[0]);
    private int GainHowManyStars => int.Parse(Data.Parameters[1]);
    private int GainHowMuchFever => int.Parse(Data.Parameters[2]);


	public override string GetDescription(int quantity)
	{
        // The threshold minus one is shown because Resolve skips at or above the threshold. With a
        // threshold of 3, the effect still triggers at multiplier 2.
        return Utu.Tr("STICKER_UFO", FeverMultiplierThreshold - 1, GainHowManyStars * quantity, GainHowMuchFever * quantity);
    }

	public override string[] GetKeywords(int quantity)
	{
		return new string[] { "fever", "fever mult" };
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
        // The check runs once, before either gain, so fever added in this same call cannot cancel
        // the star gain.
        if (game.FeverBar.FeverMultiplier >= FeverMultiplierThreshold) yield break;
        yield return game.AddFav(GainHowManyStars * quantity, isPlayer);
        yield return game.FeverBar.AddFever(GainHowMuchFever * quantity, isPlayer ? FeverBar.FeverSource.Player : FeverBar.FeverSource.Opponent);
    }
}
