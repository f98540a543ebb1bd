/*
 * When at least BugsToConvert global bug counters exist, removes that many bugs and flies star
 * animations from bug sprites. It waits for those animations to finish, then grants stars. Each
 * extra sticker adds half the base star amount, using integer division.
 */
using System.Collections;
using Godot;

public class StickerEffect_PrayingMantis :
    StickerEffectResource, IResolvable
{
    protected int BugsToConvert => int.Parse(Data.Parameters[0]);
    protected int StarsToAdd => int.Parse(Data.Parameters[1]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_GENERIC_CONVERT",
            BugsToConvert, "[icon=bug]",
            StarsToAdd + (StarsToAdd/2)*(quantity-1),
            "[icon=star]"
        );
    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] { "convert" };
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // With fewer bugs than required, nothing is removed and no stars are given.
        if (game.GetCounterCountOfType<BugCounter>(Counter.AreaFlags.Global) < BugsToConvert)
        {
            yield break;
        }

        var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
        yield return game.AddCounters<BugCounter>(new BugCounter(Counter.Area.Global), -BugsToConvert,
            source, true);

        // The bug list is read after the removal. Sprites are taken from its end backwards.
        var bugs = game.GetBugs();

        // For example, StarsToAdd 5 at quantity 3 gives 5 + 2 × 2 = 9, matching the description's
        // formula.
        var favToAdd = StarsToAdd + (StarsToAdd / 2) * (quantity - 1);
        // One animation plays per star, but no more than the number of bug nodes, so 9 stars and 4
        // bugs play 4 animations.
        var loopAmt = Mathf.Min(bugs.Count, favToAdd);
        for (var i = 0; i < loopAmt; i++)
        {
            var bugSprite = bugs[bugs.Count - 1 - i].GetNode("Node2D/Sprite2D") as Node2D;
            game.CreateStarAndAnimate(bugSprite.GlobalPosition, card.StarAnimationRoot);
        }

        // Stars are granted only after the curve animator finishes, one frame of waiting at a
        // time.
        while (game.BugsToStarsCurveAnimator.IsAnimating())
        {
            yield return null;
        }

        yield return game.AddFav(favToAdd, isPlayer);
    }
}
