/*
 * Lobster sticker: adds fish and bug counters to the global area, each amount multiplied by
 * quantity. The description and the sub-description use the same two parameters.
 */
using Godot;
using System.Collections;

public class StickerEffect_Lobster : StickerEffectResource, IResolvable
{
    protected int GainHowManyFish
    {
        get { return int.Parse(this.Data.Parameters[0]); }
    }

    protected int GainHowManyBugs
    {
        get { return int.Parse(this.Data.Parameters[1]); }
    }

    public override string GetDescription(int quantity)
    {
        // Both amounts multiply by quantity rather than adding one per copy. Parameters of 2 fish
        // and 1 bug at quantity 3 give 6 fish and 3 bugs.
        return Utu.Tr("STICKER_GENERIC_ADD_TWO", GainHowManyFish * quantity, TextIcon.Fish(30), GainHowManyBugs * quantity, TextIcon.Bug(30));
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[0];
    }

    public override string GetCardSubDescription(int quantity)
    {
        // The two counter explanations are stacked on separate lines, each prefixed with its own
        // icon.
        return Utu.Tr("COUNTER_MULTIPLE_ICON_PREFIX", TextIcon.Fish(30)) + new FishCounter(Counter.Area.Global).GetDescription(1) + " \n" + Utu.Tr("COUNTER_MULTIPLE_ICON_PREFIX", TextIcon.Bug(30)) + new BugCounter(Counter.Area.Global).GetDescription(1);
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var source = GetSource(isPlayer);
        // Fish are added before bugs, each as its own awaited step.
        yield return game.AddCounters(new FishCounter(Counter.Area.Global), GainHowManyFish * quantity, source, true);
        yield return game.AddCounters(new BugCounter(Counter.Area.Global), GainHowManyBugs * quantity, source, true);
    }
}
