/*
 * Adds Reward coin counters per copy to the global area, with the resolving side recorded as
 * source. The card sub-description shows a single coin counter's text.
 */
using System.Collections;
using System.Collections.Generic;

public partial class StickerEffect_Rainbow : StickerEffectResource, IResolvable
{
    protected int Reward { get { return int.Parse(Data.Parameters[0]); } }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_RAINBOW", quantity * Reward);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { };
    }

    public override string GetCardSubDescription(int quantity)
    {
        return CoinCounter.GetCounterDescription(1);
    }


    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        Game.Source source = GetSource(isPlayer);
        // e.g. Reward 2 with quantity 3 adds 6 coins.
        yield return game.AddCounters<CoinCounter>(new CoinCounter(Counter.Area.Global), quantity * Reward, source, true);
    }
}
