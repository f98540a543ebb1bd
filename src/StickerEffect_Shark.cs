/*
 * Plays a shark bite effect and, when enough global fish counters exist, converts FishToConvert of
 * them into fav for the resolving side. The visual starts before the fish check. On the converting
 * path, a flag set by the animation-finished handler makes the coroutine end only after the bite
 * finishes. Star sprites fly from fish nodes, and the fav is granted once the star animator is
 * idle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Godot;


public partial class StickerEffect_Shark : StickerEffectResource, IResolvable 
{
    protected int FishToConvert { get { return int.Parse(Data.Parameters[0]); } }
    protected int StarsToAdd { get { return int.Parse(Data.Parameters[1]); } }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_GENERIC_CONVERT", FishToConvert, "[icon=fish]", GetStarsToAdd(quantity), "[icon=star]");
    }
    private int GetStarsToAdd(int quantity)
    {
        // Each extra copy adds half the base, using integer division, e.g. StarsToAdd 6 with
        // quantity 3 gives 6 + 3 * 2 = 12.
        return StarsToAdd + (StarsToAdd / 2) * (quantity - 1);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "convert" };
    }
    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        //Visuals
        Control sharkEffect = (Control)game.GetSpecialFieldEffect(SpecialFieldEffectType.Shark);
        AnimationTree sharkEffectAnimationTree = sharkEffect.GetNode("AnimationTree") as AnimationTree;
        // Switching Active off and then on restarts the animation tree from the start.
        sharkEffectAnimationTree.Active = false;
        sharkEffectAnimationTree.Active = true;
        game.SetSpecialFieldEffectVisibility(SpecialFieldEffectType.Shark, true);
        bool animationDone = false;
        // When the bite animation ends, the handler marks it done and hides the effect.
        sharkEffectAnimationTree.AnimationFinished += (name) =>
        {
            if (name == "VFX_Shark_Bite_Animation")
            {
                animationDone = true;
                sharkEffect.Visible = false;
            }
        };

        // With too few fish, the coroutine ends here without waiting; the bite animation still
        // plays on by itself.
        if (game.GetCounterCountOfType<FishCounter>(Counter.AreaFlags.Global) < FishToConvert)
        {
            yield break;
        }

        // The fish nodes are read before the fish counters are removed.
        List<FieldEffect_Fish> allFish = game.GetFish();
        Game.Source source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
        yield return game.AddCounters<FishCounter>(new FishCounter(Counter.Area.Global), -FishToConvert, source, true);
        int favToAdd = GetStarsToAdd(quantity);
        // Star sprites are limited to the number of fish nodes, but the fav granted below is not.
        int starCount = Mathf.Min(allFish.Count, favToAdd);
        for (int i = 0; i < starCount; i++)
        {
            // Takes fish nodes from the end of the list backward.
            FieldEffect_Fish fish = allFish[allFish.Count - 1 - i];
            game.CreateStarAndAnimate(fish.GlobalPosition, card.StarAnimationRoot);
        }

        // Polls the animator once per frame until it is idle.
        while (game.BugsToStarsCurveAnimator.IsAnimating())
        {
            yield return null;
        }
        // Grants the full favToAdd, however many sprites flew.
        yield return game.AddFav(favToAdd, isPlayer);

        // Holds the coroutine until the bite animation reports it has finished.
        while (!animationDone)
        {
            yield return null;
        }
    }
}
