/*
 * Pools the candy of both sides on the cake, then hands it back one piece at a time, alternating
 * between the players, and finally gives the caster extra candy. The candy nodes fly in towards
 * the cake, the bars are emptied, and each piece flies out to a bar and is credited. The
 * gained-candy events run once for each side after every piece has landed, not once per piece. The
 * ExtraCandy bonus is added even when neither side had any candy.
 */
using Godot;
using System;
using System.Collections.Generic;


public class StickerEffect_Cake : StickerEffectResource, IResolvable
{
    private int ExtraCandy => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_CAKE", ExtraCandy * quantity);
    }

    public override string[] GetKeywords(int quantity)
    {
        return Array.Empty<string>();
    }

    public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        yield return new WaitForSeconds(0.5f);

        var myCandies = isPlayer ? game.NpcCandyBar.CandyCount : game.PlayerCandyBar.CandyCount;
        var theirCandies = !isPlayer ? game.NpcCandyBar.CandyCount : game.PlayerCandyBar.CandyCount;
        // Because this is the sum of both bars, it does not matter which bar each side's local
        // reads.
        var totalCandy = myCandies + theirCandies;
        if (totalCandy > 0)
        {
            var cakeGlobalPos = card.GetStickerByStickerEffectType<StickerEffect_Cake>().GlobalPosition;

            List<Control> candies = new List<Control>();
            // The time between pieces shrinks as the pool grows, so handing out 4 candies takes
            // about one second in all.
            var candyAnimationTime = 1f / totalCandy;
            for (int i = 0; i < game.PlayerCandyBar.CandyCount; i++)
            {
                var candyNode = game.CreateCandy(game.PlayerCandyBar.GlobalPosition);
                candies.Add(candyNode);
                // Each piece lands at a random point within 100 units of the cake.
                game.CandyShareInCurveAnimator.Animate(candyNode, cakeGlobalPos + RandomPointInsideUnitCircle() * 100f);
            }
            for (int i = 0; i < game.NpcCandyBar.CandyCount; i++)
            {
                var candyNode = game.CreateCandy(game.NpcCandyBar.GlobalPosition);
                candies.Add(candyNode);
                game.CandyShareInCurveAnimator.Animate(candyNode, cakeGlobalPos + RandomPointInsideUnitCircle() * 100f);
            }
            // Both bars are emptied after the fly-in has started, so the bar counts read in the
            // loops above are still the full amounts.
            yield return game.AddCandy(-game.NpcCandyBar.CandyCount, false);
            yield return game.AddCandy(-game.PlayerCandyBar.CandyCount, true);

            while (game.CandyShareInCurveAnimator.IsAnimating())
            {
                yield return null;
            }

            int playerCandyGain = 0, opponentCandyGain = 0;
            for (int i = 0; i < candies.Count; i++)
            {
                var candy = candies[i];
                // Even indices go to the caster: of 5 pooled candies the caster gets indices 0, 2
                // and 4 (3 pieces) and the other side gets 2, so an odd pool favours the caster.
                var gainForPlayer = i % 2 == 0;
                if (!isPlayer)
                    gainForPlayer = !gainForPlayer;

                if (gainForPlayer)
                {
                    playerCandyGain++;
                    game.CandyShareOutCurveAnimator.Animate(candy, game.PlayerCandyBar);
                    yield return new WaitForSeconds(candyAnimationTime);
                }
                else
                {
                    opponentCandyGain++;
                    game.CandyShareOutCurveAnimator.Animate(candy, game.NpcCandyBar);
                    yield return new WaitForSeconds(candyAnimationTime);
                }
                if (gainForPlayer)
                    yield return game.AddCandy(1, true, false);
                else
                    yield return game.AddCandy(1, false, false);
                candy.QueueFree();
            }

            while (game.CandyShareOutCurveAnimator.IsAnimating())
            {
                yield return null;
            }
            yield return game.InvokeGainedCandyEvents(isPlayer, playerCandyGain);
            yield return game.InvokeGainedCandyEvents(!isPlayer, opponentCandyGain);
        }
        yield return game.AddCandy(ExtraCandy * quantity, isPlayer);
    }

    Vector2 RandomPointInsideUnitCircle()
    {
        // Taking the square root of the radius spreads the points evenly over the disc instead of
        // bunching them near the centre.
        var angle = GD.Randf() * 2 * Mathf.Pi;
        var p = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
        var scale = Mathf.Sqrt(GD.Randf());
        return p * scale;
    }
}
