/*
 * Steals both candy and stars from the other side in a single resolve. Candy grows by 2 and stars
 * by 3 for each extra sticker, and each amount is capped at the victim's holdings. The candy taken
 * is also added to game.PlayerStoleCandyDuringThisTurn.
 */
using System.Collections;
using Godot;

public class StickerEffect_PirateShip : StickerEffectResource, IResolvable
{
    private int StealHowManyCandy => int.Parse(Data.Parameters[0]);
    private int StealHowManyStars => int.Parse(Data.Parameters[1]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_PIRATESHIP",
            GetStealHowManyCandy(quantity), GetStealHowManyStars(quantity), quantity);
    }

    private int GetStealHowManyStars(int quantity)
    {
        // For example, a base of 2 at quantity 2 gives 2 + 3 = 5 stars.
        return StealHowManyStars + (quantity - 1) * 3;
    }

    private int GetStealHowManyCandy(int quantity)
    {
        return StealHowManyCandy + (quantity - 1) * 2;
    }

    public override string[] GetKeywords(int quantity)
    {
        return System.Array.Empty<string>();
    }
    
    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // The victim is the other side, so an NPC resolve targets the player's candy bar.
        var victimCandyBar = !isPlayer ? game.PlayerCandyBar : game.NpcCandyBar;

        var takeHowManyCandy = GetStealHowManyCandy(quantity);
        var amtToTakeCandy = Mathf.Min(takeHowManyCandy, victimCandyBar.CandyCount);

        var takeHowManyStars = GetStealHowManyStars(quantity);
        // Both caps are computed before any transfer, so moving candy cannot change the star cap.
        var amtToTakeStars = Mathf.Min(takeHowManyStars, game.GetFav(!isPlayer));

        yield return game.AddCandy(-amtToTakeCandy, !isPlayer);
        yield return game.AddCandy(amtToTakeCandy, isPlayer);
        
        // This is added whichever side resolved, including when the amount is zero.
        game.PlayerStoleCandyDuringThisTurn += amtToTakeCandy;

        // There is no early exit, so zero-amount transfers still go through AddCandy and AddFav.
        yield return game.AddFav(-amtToTakeStars, !isPlayer);
        yield return game.AddFav(amtToTakeStars, isPlayer);
    }
}
