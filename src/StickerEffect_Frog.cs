/*
 * Turns bugs on the field into stars for the resolving side. It removes up to HowManyBugs global
 * bug counters, flies a star sprite from each of the topmost bug nodes, waits for that animation
 * to finish, and then grants the stars.
 */
using System.Collections;
using Godot;

public class StickerEffect_Frog : StickerEffectResource, IResolvable
{
    int HowManyBugs => int.Parse(Data.Parameters[0]);
    int StarsPerBug => int.Parse(Data.Parameters[1]);

    public override string GetDescription(int quantity) =>
        Utu.Tr("STICKER_FROG", StarsPerBug*quantity, HowManyBugs);
    public override string[] GetKeywords(int quantity) => new[] {"convert"};

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var bugCountOnField = game.GetCounterCountOfType<BugCounter>(Counter.AreaFlags.Global);
        if (bugCountOnField <= 0)
            yield break;
        // With 5 bugs, HowManyBugs 3, StarsPerBug 2 and quantity 1, three bugs are removed and 6
        // stars are gained.
        var convertAmount = Mathf.Min(bugCountOnField, HowManyBugs);
        var starsToGain = StarsPerBug*convertAmount*quantity;
        // The bug nodes are captured before the counters drop, so their sprites are still
        // available as star start points.
        var allBugs = game.GetBugs();
        var source = GetSource(isPlayer);
        yield return game.AddCounters<BugCounter>(new BugCounter(Counter.Area.Global), -convertAmount, source);
        // No more star sprites are animated than there are bug nodes, taken from the end of the
        // list.
        var starCount = Mathf.Min(allBugs.Count, starsToGain);
        for (int i = 0; i < starCount; i++)
        {
            Bug topBug = allBugs[allBugs.Count - 1 - i];
            var bugSprite = topBug.GetNode("Node2D/Sprite2D") as Node2D;
            game.CreateStarAndAnimate(bugSprite.GlobalPosition, card.StarAnimationRoot);
        }
        // The stars are added only after the curve animation stops.
        while (game.BugsToStarsCurveAnimator.IsAnimating())
            yield return null;
        yield return game.AddFav(starsToGain, isPlayer);
    }
}
