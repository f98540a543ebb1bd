/*
 * Steals stars (fav) from the other side and gives them to the resolving side. The amount is the
 * first parameter plus two for each extra sticker, capped at what the other side holds.
 */
using System.Collections;
using Godot;

public class StickerEffect_PirateHat : StickerEffectResource, IResolvable
{
    private int StealHowManyStars => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_GENERIC_STEAL",
            GetStealHowManyStars(quantity), "[icon=star]");
    }

    private int GetStealHowManyStars(int quantity)
    {
        // For example, a base of 3 at quantity 3 gives 3 + 2 × 2 = 7.
        return StealHowManyStars + (quantity - 1) * 2;
    }

    public override string[] GetKeywords(int quantity)
    {
        return System.Array.Empty<string>();
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var total = game.GetFav(!isPlayer);
        var amtToTakeHowMany = GetStealHowManyStars(quantity);
        // A steal of 7 against 4 held stars takes 4. At zero or below, nothing is transferred.
        var stars = Mathf.Min(amtToTakeHowMany, total);
        if (stars <= 0)
            yield break;

        // Subtracting before adding moves an equal amount, so the combined total is unchanged.
        yield return game.AddFav(-stars, !isPlayer);
        yield return game.AddFav(stars, isPlayer);
    }
}
