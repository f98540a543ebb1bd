/*
 * Steals stars (fav) from the other side for the resolving side. The amount is the first parameter
 * plus one for each extra sticker, capped at the stars the other side holds.
 */
using System.Collections;
using Godot;

public class StickerEffect_PirateHook : StickerEffectResource, IResolvable
{
    private int StealHowManyStars => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_GENERIC_STEAL",
            GetStealHowManyStars(quantity), "[icon=star]");
    }
    public override string[] GetKeywords(int quantity)
    {
        return System.Array.Empty<string>();
    }

    private int GetStealHowManyStars(int quantity)
    {
        // For example, a base of 2 at quantity 3 gives 2 + 2 = 4.
        return StealHowManyStars + (quantity - 1);
    }
    
    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var heldStars = game.GetFav(!isPlayer);
        var amtToTakeHowMany = GetStealHowManyStars(quantity);
        // A steal of 4 against 1 held star takes 1. If the other side holds none, resolve ends
        // before any AddFav calls.
        var stars = Mathf.Min(amtToTakeHowMany, heldStars);
        if (stars <= 0)
            yield break;

        yield return game.AddFav(-stars, !isPlayer);
        yield return game.AddFav(stars, isPlayer);
    }
}
