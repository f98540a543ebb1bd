/*
 * Lowers fever for the resolving side, then awards stars if the fever multiplier has fallen below
 * a parameter threshold.
 */
using System.Collections;
using System.Collections.Generic;
using Godot;

/// <summary>
/// Archer Hat: Reduce fever by 1, if fever multiplier is 2 or less gain 3 stars.
/// </summary>
public class StickerEffect_ArcherHat : StickerEffectResource, IResolvable
{
    protected int DecreaseFever => int.Parse(Data.Parameters[0]);
    protected int GainHowMuchFav => int.Parse(Data.Parameters[1]);
    protected int FeverThreshold => int.Parse(Data.Parameters[2]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_ARCHERHAT", DecreaseFever * quantity, GetGainHowMuchFav(quantity));
    }

    private int GetGainHowMuchFav(int quantity)
    {
        // Extra copies add 1 each: a base of 3 with quantity 2 gives 4 stars.
        return GainHowMuchFav + (quantity - 1);
    }
    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "fever", "fever mult" };
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        yield return game.FeverBar.AddFever(-DecreaseFever * quantity, isPlayer ? FeverBar.FeverSource.Player : FeverBar.FeverSource.Opponent);

        // Evaluated after the reduction, and the multiplier must be strictly below the threshold.
        // With a threshold of 3, a multiplier of exactly 3 gives nothing.
        if (game.FeverBar.FeverMultiplier < FeverThreshold)
        {
            yield return game.AddFav(GetGainHowMuchFav(quantity), isPlayer, false);
        }
    }
}
