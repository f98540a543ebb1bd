/*
 * Lizard sticker: removes bug counters from the global area and draws one card per bug removed, up
 * to a cap that rises by one for each extra copy.
 */
using Godot;
using System.Collections;

public class StickerEffect_Lizard : StickerEffectResource, IResolvable
{
    private int HowManyBugs
    {
        get { return int.Parse(this.Data.Parameters[0]); }
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_LIZARD", GetHowManyTimes(quantity));
    }

    private int GetHowManyTimes(int quantity)
    {
        return HowManyBugs + (quantity - 1);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] {"convert"};
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        int bugsInWholeField = game.GetCounterCountOfType<BugCounter>(Counter.AreaFlags.Global);
        // The cap is limited by the bugs actually present. With 2 bugs and a cap of 4, only 2 bugs
        // are removed and 2 cards drawn.
        int cardsToDraw = Mathf.Min(bugsInWholeField, GetHowManyTimes(quantity));
        var source = GetSource(isPlayer);
        // The amount is negated to take bugs away.
        yield return game.AddCounters(new BugCounter(Counter.Area.Global), -cardsToDraw, source, true);
        yield return game.DrawCards(isPlayer, cardsToDraw);
    }
}
