/*
 * Destroys random stars, one at a time, picked from both sides together, so the side holding more
 * stars is more likely to lose one. For each star it plays a black-hole effect on the target's
 * last star, waits briefly, plays a sound and then removes the star. It ends early once neither
 * side has any stars left.
 */
using Godot;
using System;
using System.Collections.Generic;


public class StickerEffect_BlackHole : StickerEffectResource, IResolvable
{
    protected int DestroyHowManyRandomStars => int.Parse(Data.Parameters[0]);
    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_BLACKHOLE", quantity * DestroyHowManyRandomStars);
    }

    public override string[] GetKeywords(int quantity)
    {
        return Array.Empty<string>();
    }

    public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        for (int i = 0; i < quantity * DestroyHowManyRandomStars; i++)
        {
            var playerStars = game.GetFav(true);
            var npcStars = game.GetFav(false);
            var totalStars = playerStars + npcStars;
            // Checked before RandiRange, which would otherwise be called with an empty range from
            // 1 to 0.
            if (totalStars == 0)
            {
                yield break;
            }

            // The pick is weighted by the star counts: with the player on 3 and the NPC on 1, a
            // roll of 1 to 3 hits the player and a roll of 4 hits the NPC.
            var randFav = RunInfo.RNG.RandiRange(1, totalStars);
            var targetPlayer = randFav <= playerStars;
            var playerStarFav = game.GetStars(targetPlayer ? PlayerFlags.Player : PlayerFlags.NPC);
            // The effect is drawn only when the target has star nodes to point at; the star is
            // removed even when it is not drawn.
            if (playerStarFav.Count > 0)
            {
                var star2 = playerStarFav[playerStarFav.Count - 1].GetNode("Star2") as Control;
                // Finds the on-screen centre of the Star2 node by rotating and scaling its pivot
                // offset from its global position.
                var pos = star2.GlobalPosition + (star2.PivotOffset.Rotated(star2.Rotation) * star2.GetGlobalScale());
                game.CreateBlackHoleVFX(pos);
            }
            yield return new WaitForSeconds(0.125f);

            MusicManager.PlaySound("blackhole_removestar");
            if (targetPlayer)
                yield return game.AddFav(-1, true);
            else
                yield return game.AddFav(-1, false);
        }
    }
}
