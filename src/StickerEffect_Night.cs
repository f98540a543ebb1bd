/*
 * Night sticker: when its card is drawn, removes every day counter from all areas, then adds night
 * counters, two per copy.
 */
using Godot;
using System.Collections;

public class StickerEffect_Night : StickerEffectResource, IOnDrawResolvable
{
    private int HowManyTokens
    {
        get { return 2; }
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("GENERIC_ONDRAW_REMOVETHENADD", "[icon=day]", HowManyTokens * quantity, "[icon=night]");
    }

    public override string GetCardSubDescription(int quantity)
    {
        return new NightCounter().GetDescription(1);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[]{"on draw", "counters"};
    }

    public IEnumerator OnDraw_Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
        // Day counters are searched in every area, so the removal is not limited to the resolving
        // side.
        foreach (var counter in game.GetCounters(Counter.AreaFlags.All))
        {
            if (counter.CounterResource is DayCounter)
            {
                // Each day counter stack is cleared by adding its own quantity negated, one
                // awaited step per stack.
                yield return  game.AddCounters(counter.CounterResource, -counter.Quantity, source, true);
            }
        }

        // Night counters are added only after all day counters are removed; quantity 2 adds 4.
        yield return game.AddCounters(new NightCounter(), HowManyTokens * quantity, source, true);
    }
}
