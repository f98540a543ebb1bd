using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Godot;

/// <summary>
/// Turns shield counters from every area into stars for the resolving side. The gain is capped by a
/// limit that scales with quantity.
/// </summary>
public class StickerEffect_Armadillo : StickerEffectResource, IResolvable
{
    private int HowManyStarsPerShield => int.Parse(Data.Parameters[0]);
    private int GainStarsLimit => int.Parse(Data.Parameters[1]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_GENERIC_GAIN_FOREACH", HowManyStarsPerShield, "[icon=star]", "[icon=shield]", quantity * GainStarsLimit, "[icon=star]");
    }

    public override string[] GetKeywords(int quantity)
    {
        return Array.Empty<string>();
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var shieldCount = GetShieldCounterQuantities(game, Counter.AreaFlags.All);

        // With no shields, AddFav is not called at all.
        if (shieldCount <= 0)
        {
            yield break;
        }

        // Example: 2 stars per shield, 4 shields, limit 5, quantity 1 gives min(8, 5) = 5.
        var gain = Mathf.Min(shieldCount * HowManyStarsPerShield, quantity * GainStarsLimit);
        yield return game.AddFav(gain, isPlayer, false);

    }
}
