/*
 * Music Note sticker: resolves once per copy. Each pass grants candy based on the current streak
 * count, then adds one streak counter to the resolving side. Because the streak grows inside the
 * loop, later passes can pay more, up to a cap that rises by one for each extra copy.
 */
using Godot;
using System.Collections;

public class StickerEffect_MusicNote : StickerEffectResource, IResolvable
{
        protected int GainHowManyCandyPerCombo
    {
        get { return int.Parse(this.Data.Parameters[1]); }
    }

    protected int UpToHowManyCandy
    {
        get { return int.Parse(this.Data.Parameters[2]); }
    }

    public override string GetDescription(int quantity)
    {
        // There are three text variants: single, one repeat, and several repeats. The last one
        // passes the repeat count as quantity - 1.
        if (quantity > 2)
        {
            return Utu.Tr("STICKER_MUSICNOTE_REPEAT", GainHowManyCandyPerCombo, GetHowManyCandy(quantity), quantity - 1);
        }

        if (quantity == 2)
        {
            return Utu.Tr("STICKER_MUSICNOTE_REPEATONCE", GainHowManyCandyPerCombo, GetHowManyCandy(quantity));
        }
        return Utu.Tr("STICKER_MUSICNOTE", GainHowManyCandyPerCombo, GetHowManyCandy(quantity));
    }

    private int GetHowManyCandy(int quantity)
    {
        // Example: a cap parameter of 5 at quantity 2 gives 6.
        return UpToHowManyCandy + (quantity - 1);
    }

    public override string[] GetKeywords(int quantity)
    {
        // Only stacked copies get the repeat keyword.
        return quantity <= 1 ? new string[0] : new[] { "repeat" };
    }

    public override string GetCardSubDescription(int quantity)
    {
        return StreakCounter.GetCounterDescription(Counter.Area.Player);
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
        for (int i = 0; i < quantity; i++)
        {
            var side = isPlayer ? Counter.AreaFlags.Player : Counter.AreaFlags.Opponent;
            // Streak counters in the global area or the resolving side's area count. Example: 2
            // candy per combo, cap 6 and 1 streak give min(6, 2) = 2 on the first pass. With 2
            // streaks on the next pass, that becomes min(6, 4) = 4.
            int gainHowManyCandy = Mathf.Min(GetHowManyCandy(quantity), GainHowManyCandyPerCombo * game.GetCounterCountOfType<StreakCounter>(Counter.AreaFlags.Global | side));
            yield return game.AddCandy(gainHowManyCandy, isPlayer);
            // The streak is added after the candy, so each pass sees one more counter than the
            // pass before.
            yield return game.AddCounters(new StreakCounter(isPlayer ? Counter.Area.Player : Counter.Area.Opponent), 1, source, true);
        }
    }
}
