/*
 * Snake counters eat bugs at the end of their owner's turn and turn each one into stars. While the
 * counter is shown, the snake field effect for the owner's side is visible. At the end of the
 * turn, the snake bites once per bug, up to its quantity, counting bugs in the global area and the
 * owner's area. Each bite plays the bite animation, removes one global bug counter, sends a star
 * from the top bug's sprite to the owner's fav bar, waits for that flight to end, and then grants
 * HowManyStars fav.
 */
using System;
using System.Collections;
using System.Linq;
using Godot;

public class SnakeCounter : CounterResource, IEndOfTurnResolvable
{
    int HowManyStars => Int32.Parse(Data.Parameters[0]);

    public SnakeCounter(Counter.Area area) : base("Snake", area)
    {
    }

    public override CounterResource CreateNew(Counter.Area area)
    {
        return new SnakeCounter(area);
    }

    public override string GetDescription(int quantity)
    {
        if (Area == Counter.Area.Global)
        {
            return Utu.Tr("COUNTER_SNAKE_GLOBAL", new object[] { HowManyStars, quantity });
        }
        else if (Area == Counter.Area.Player)
        {
            return Utu.Tr("COUNTER_SNAKE_PLAYER", new object[] { HowManyStars, quantity });
        }
        else if (Area == Counter.Area.Opponent)
        {
            return Utu.Tr("COUNTER_SNAKE_OPPONENT", new object[] { HowManyStars, quantity });
        }

        throw new NotImplementedException();
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { };
    }

    public override IEnumerator OnVisualRepresentationCreated()
    {
        if (Area == Counter.Area.Global)
        {
            throw new NotImplementedException();
        }

        SpecialFieldEffectType field = Area == Counter.Area.Player ? SpecialFieldEffectType.Snake_Player : SpecialFieldEffectType.Snake_Opponent;
        Game.SetSpecialFieldEffectVisibility(field, true);
        yield break;
    }

    public override IEnumerator OnVisualRepresentationDestroyed()
    {
        SpecialFieldEffectType field = Area == Counter.Area.Player ? SpecialFieldEffectType.Snake_Player : SpecialFieldEffectType.Snake_Opponent;
        Game.SetSpecialFieldEffectVisibility(field, false);
        yield break;
    }

    public IEnumerator EndOfTurnResolve()
    {
        if (Area == Counter.Area.Global)
        {
            throw new NotImplementedException();
        }

        bool isPlayer = Area == Counter.Area.Player;
        // The opponent's area is left out of the count, so only bugs that are global or on the
        // owner's side can be eaten.
        Counter.AreaFlags area = isPlayer ? Counter.AreaFlags.Global | Counter.AreaFlags.Player : Counter.AreaFlags.Global | Counter.AreaFlags.Opponent;
        int bugs = Game.GetCounterCountOfType<BugCounter>(area);
        if (bugs <= 0)
            yield break;

        SpecialFieldEffectType field = isPlayer ? SpecialFieldEffectType.Snake_Player : SpecialFieldEffectType.Snake_Opponent;
        Game.Source source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
        // The bite count is min(bugs, snakes): 4 bugs and 2 snakes give two bites, and 1 bug with
        // 3 snakes gives one.
        for (int i = 0; i < Mathf.Min(bugs, Quantity); i++)
        {
            var allBugs = Game.GetBugs();
            // The bug list is fetched again for every bite, before the removal, and only its last
            // entry is taken; GetRange needs the list to hold at least one bug.
            var bugsToBeRemoved = allBugs.GetRange(allBugs.Count - 1, 1); // Get the top bug

            // The bite plays at the current game speed, and once it finishes, the idle animation
            // is played again.
            AnimationPlayer animator = (AnimationPlayer)Game.GetSpecialFieldEffect(field).GetNode("AnimationPlayer");
            animator.SpeedScale = GameSettings.Instance.GameSpeed;
            animator.Play("Snake_Bite_Animation");
            animator.AnimationFinished += (_) => { animator.Play("Snake_Idle_Animation"); }; ;

            // One bug is removed from the global area on every bite, whichever of the counted
            // areas the bug was in.
            yield return Game.AddCounters<BugCounter>(new BugCounter(Counter.Area.Global), -1, source, true);
            foreach (var bugCounter in bugsToBeRemoved)
            {
                // The star starts from the sprite of the bug that was captured before the removal.
                var sprite = (Node2D)bugCounter.GetNode("Node2D/Sprite2D");
                Game.CreateStarAndAnimate(sprite.GlobalPosition, Game.GetFavPointBar(isPlayer));
            }

            // Waits frame by frame until the bugs-to-stars animation stops, so the fav is added
            // only after the star's flight has ended.
            while (Game.BugsToStarsCurveAnimator.IsAnimating())
                yield return null;

            // Each bite adds HowManyStars fav, so a parameter of 2 with two bites gives 4 in
            // total.
            yield return Game.AddFav(HowManyStars, isPlayer, true);
        }
    }
}
