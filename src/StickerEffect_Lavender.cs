/*
 * Lavender sticker: recovers fav for the resolving side when that side is behind. The amount
 * scales with leaf counters across every area and is capped by both the deficit and a maximum. The
 * per-leaf amount and the maximum each grow by half their base for every extra copy.
 */
using Godot;
using System.Collections;

public class StickerEffect_Lavender : StickerEffectResource, IResolvable
{
    private int MaximumRecovery
    {
        get { return int.Parse(this.Data.Parameters[0]); }
    }
    private int RecoverHowMuchPerLeaf
    {
        get { return 6; }
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_LAVENDER", GetRecoveryAmountPerLeaf(quantity), GetMaximumRecoveryAmount(quantity));
    }

    private int GetMaximumRecoveryAmount(int quantity)
    {
        // This uses integer halving. A base of 5 at quantity 3 gives 5 + 2*2 = 9.
        return MaximumRecovery + (MaximumRecovery / 2) * (quantity - 1);
    }

    private int GetRecoveryAmountPerLeaf(int quantity)
    {
        return RecoverHowMuchPerLeaf + (RecoverHowMuchPerLeaf / 2) * (quantity - 1);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] { "recover" };
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // The sign is flipped so that a positive value is how far the bar leans against the
        // resolving side. At zero, or when the bar is in this side's favor, nothing happens.
        int fav = isPlayer ? -game.FavBar.Fav : game.FavBar.Fav;
        if (fav <= 0)
        {
            yield break;
        }

        int leafCountForWholeExuberance = GetLeafCounterQuantities(game, Counter.AreaFlags.All);
        if (leafCountForWholeExuberance <= 0)
        {
            yield break;
        }

        // Example: quantity 1, 3 leaves, a deficit of 10 and a maximum of 12 give min(6*3, 10) =
        // 10, which stays 10 after clamping to 0..12.
        var howMuchFavToRecover = Mathf.Clamp(Mathf.Min(GetRecoveryAmountPerLeaf(quantity) * leafCountForWholeExuberance, fav), 0, GetMaximumRecoveryAmount(quantity));
        yield return game.FavBar.AddFav(isPlayer ? howMuchFavToRecover : -howMuchFavToRecover, new[] { card });
    }
}
