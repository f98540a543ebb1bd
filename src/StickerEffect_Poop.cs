/*
 * Adds bug counters, the first parameter times quantity, to the global area. The source is set to
 * the resolving side.
 */
using System.Collections;

public class StickerEffect_Poop :
    StickerEffectResource, IResolvable
{
    protected int GainHowManyBugs => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_BUG",
            GainHowManyBugs * quantity
        );
    }

    public override string GetCardSubDescription(int quantity)
    {
        // The sub-description comes from BugCounter's static description with an amount of 1.
        return BugCounter.GetCounterDescription(1);
    }

    public override string[] GetKeywords(int quantity)
    {
        return System.Array.Empty<string>();
    }
    
    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
        // Bugs always go to the global area, and only the source records which side added them.
        yield return game.AddCounters<BugCounter>(
            new BugCounter(Counter.Area.Global),
            GainHowManyBugs * quantity,
            source, true);
    }
}
