/*
 * Ostrich sticker: grants a fixed fav amount per copy, plus a bonus from the current fever
 * multiplier.
 */
using Godot;
using System.Collections;

public class StickerEffect_Ostrich : StickerEffectResource, IResolvable
{
    protected int GainHowManyFav
    {
        get { return int.Parse(this.Data.Parameters[0]); }
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_OSTRICH_MULTIPLE", GainHowManyFav * quantity, quantity + 1);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] {"fever mult"};
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // Example: 3 fav at quantity 2 with a multiplier of 4 gives 3*2 + 3*4 = 18.
        var favToGain = (GainHowManyFav * quantity) + ((quantity + 1) * game.FeverBar.FeverMultiplier);
        yield return game.AddFav(favToGain, isPlayer);
    }
}
