/*
 * Otter sticker: spends a fixed number of global fish counters to grant fav multiplied by
 * quantity. Star animations start from fish positions, and fav is added only after the curve
 * animator finishes.
 */
using Godot;
using System;
using System.Collections;

public class StickerEffect_Otter : StickerEffectResource, IResolvable
{
    protected int FishToConvert
    {
        get { return int.Parse(this.Data.Parameters[0]); }
    }
    
    protected int StarsToAdd
    {
        get { return int.Parse(this.Data.Parameters[1]); }
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_GENERIC_CONVERT", FishToConvert, "[icon=fish]", StarsToAdd * quantity, "[icon=star]");
    }

    public override string[] GetKeywords(int quantity)
    {
        return new []{"convert"};
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // If there are too few fish, nothing is spent or gained. The fish cost does not grow with
        // quantity.
        if (game.GetCounterCountOfType<FishCounter>(Counter.AreaFlags.Global) < FishToConvert)
        {
            yield break;
        }

        var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
        // The fish list is captured before the counters are removed, and the animation reads
        // positions from it afterwards.
        var allFish = game.GetFish();
        yield return game.AddCounters(new FishCounter(Counter.Area.Global), -FishToConvert, source, true);
        var favToAdd = StarsToAdd * quantity;
        int favToPlay = Mathf.Min(allFish.Count, favToAdd);
        for (int i = 0; i < favToPlay; i++)
        {
            // Stars are taken from the end of the list, at most one per fish. With 3 fish and 5
            // fav, 3 stars animate while all 5 fav are still added.
            var fish = allFish[allFish.Count - 1 - i];
            game.CreateStarAndAnimate(fish.GlobalPosition, card.StarAnimationRoot);
        }

        // Waits one frame at a time until the animator reports it is done.
        while (game.BugsToStarsCurveAnimator.IsAnimating())
        {
            yield return null;
        }

        yield return game.AddFav(favToAdd, isPlayer);
    }
}
