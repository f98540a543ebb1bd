/*
 * Gives a percentage chance to win the match on the spot, and each copy of the sticker adds its
 * WinPercentage to that chance.
 */
using Godot;
using System;
using System.Collections.Generic;


public class StickerEffect_Best : StickerEffectResource, IResolvable
{
    protected int WinPercentage => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_BEST", WinPercentage * quantity);
    }

    public override string[] GetKeywords(int quantity)
    {
        return Array.Empty<string>();
    }

    public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // With WinPercentage 10 and two copies the threshold is 0.2, so a roll of 0.2 or less
        // wins; any higher roll ends the coroutine with no effect.
        if (!(RunInfo.RNG.Randf() <= (WinPercentage * quantity) / 100f))
        {
            yield break;
        }
        // Stops this card resolving and empties the play queue before the win, so no further
        // effects run after the game is decided.
        card.StopCardResolve();
        game.ClearPlayCardQueue();
        game.FavBar.AddFavWithoutAnyTriggers(game.FavBar.OpponentTotalFav);
        yield return game.EndGameToWin();
    }
}
