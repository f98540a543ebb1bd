/*
 * Converts bugs into candy for the resolving side, capped at BugLimit per copy of the sticker. It
 * flies one candy from each of the first bug nodes to that side's candy bar, waits for every
 * flight, then grants the candy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Godot;

public partial class StickerEffect_QueenBee : StickerEffectResource, IResolvable
{
    private int BugLimit { get { return int.Parse(Data.Parameters[0]); } }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_QUEENBEE", BugLimit * quantity);
    }
    public override string[] GetKeywords(int quantity)
    {
        return new string[] { };
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        int bugs = game.GetCounterCountOfType<BugCounter>(Counter.AreaFlags.Global);

        // Caps the amount, e.g. BugLimit 3 and quantity 2 allow at most 6, so 10 global bug
        // counters give 6.
        bugs = Math.Min(bugs, BugLimit * quantity);

        List<Bug> allBugs = game.GetBugs();
        // GetRange is clamped to the node list size because the counter count can exceed it; the
        // candy granted below still uses bugs.
        List<Bug> toCandyBugs = allBugs.GetRange(0, Math.Min(allBugs.Count, bugs));
        CandyBar toBar = isPlayer ? game.PlayerCandyBar : game.NpcCandyBar;

        foreach (Bug bug in toCandyBugs)
        {
            Node2D bugSpriteNode = bug.GetNode(("Node2D/Sprite2D")) as Node2D;
            Control candy = game.CreateCandy(bugSpriteNode.GlobalPosition);
            game.BugsToCandyCurveAnimator.Animate(candy, toBar, 1f, () => candy.QueueFree(), 0f);
        }
        // Candy is granted only after every flight has finished.
        while (game.BugsToCandyCurveAnimator.IsAnimating())
        {
            yield return null;
        }

        yield return game.AddCandy(bugs, isPlayer, true);
    }
}
