/*
 * Pangolin sticker: grants fav per shield counter across every area, with a per-shield rate that
 * rises by one for each extra copy and a fixed cap on the total.
 */
using Godot;
using System.Collections;
using System.Linq;

public class StickerEffect_Pangolin : StickerEffectResource, IResolvable
{
    private int HowManyStarsPerShield
    {
        get { return int.Parse(this.Data.Parameters[0]); }
    }
    private int GainStarsLimit
    {
        get { return int.Parse(this.Data.Parameters[1]); }
    }

    public override string GetDescription(int quantity)
    {
        // The cap that is shown and applied stays at the parameter value regardless of quantity.
        return Utu.Tr("STICKER_GENERIC_GAIN_FOREACH", GetHowManyShieldsPerStar(quantity), "[icon=star]", "[icon=shield]", GainStarsLimit, "[icon=star]");
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[0];
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        int shieldCount = GetShieldCounterQuantities(game, Counter.AreaFlags.All);

        // With no shields, no fav is granted.
        if (shieldCount <= 0)
        {
            yield break;
        }

        // Example: 4 shields at a rate of 2 with a cap of 6 give min(8, 6) = 6.
        var starsToGain = Mathf.Min(shieldCount * GetHowManyShieldsPerStar(quantity), GainStarsLimit);
        yield return game.AddFav(starsToGain, isPlayer);
    }

    private int GetHowManyShieldsPerStar(int quantity)
    {
        return HowManyStarsPerShield + (quantity - 1);
    }
}
