/*
 * Grants fav only when the fever multiplier has reached FeverMultiplierThreshold; below it,
 * resolving does nothing. The amount has a fixed step per extra copy.
 */
using System.Collections;
using System.Collections.Generic;
using Godot;

public partial class StickerEffect_Satellite : StickerEffectResource, IResolvable
{
    private int FeverMultiplierThreshold { get { return int.Parse(Data.Parameters[0]); } }
    private int GainHowManyStars { get { return int.Parse(Data.Parameters[1]); } }
    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_SATELLITE", GetGainHowManyStars(quantity));
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "fever mult" };
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // The threshold is inclusive: a multiplier equal to it still pays.
        if(game.FeverBar.FeverMultiplier < FeverMultiplierThreshold)
        {
            yield break;
        }
        yield return game.AddFav(GetGainHowManyStars(quantity), isPlayer);
    }

    private int GetGainHowManyStars(int quantity)
    {
        // Each extra copy adds a fixed 5, e.g. base 10 with quantity 3 gives 10 + 5 * 2 = 20.
        return GainHowManyStars + 5 * (quantity - 1);
    }
}
