/*
 * When a card carrying this sticker is drawn, it lowers fever and may award stars to the side
 * opposite the one passed as isPlayer.
 */
using System.Collections;
using System.Collections.Generic;
using Godot;

/// <summary>
/// Archer Bullseye Hit: Reduce fever by 3. Get 2 more fav if the fever's multiplier is less than 2.
/// </summary>
public class StickerEffect_ArcherBullsEyeTargetHit : StickerEffectResource, IOnDrawResolvable, ITempCard
{
    private int ReduceHowMuchFever => int.Parse(Data.Parameters[0]);
    private int GiveHowManyStars => int.Parse(Data.Parameters[1]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_ARCHERBULLSEYETARGETHIT", ReduceHowMuchFever * quantity, GiveHowManyStars * quantity);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] { "on draw", "fever", "fever mult", "temporary" };
    }

    public IEnumerator OnDraw_Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        yield return game.FeverBar.AddFever(-ReduceHowMuchFever * quantity, isPlayer ? FeverBar.FeverSource.Player : FeverBar.FeverSource.Opponent);

        // Checked after the fever reduction, so the lowered multiplier is what counts. Any
        // multiplier of 1 or less passes.
        if (game.FeverBar.FeverMultiplier <= 1)
        {
            // Because of !isPlayer, the stars go to the other side. They scale with quantity, like
            // the fever drop.
            yield return game.AddFav(GiveHowManyStars * quantity, !isPlayer, false);
        }
    }
}
