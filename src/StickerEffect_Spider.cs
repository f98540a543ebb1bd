/*
 * Adds spider web counters to the drawing side's area whenever the draw hook fires. It implements
 * only IOnDrawResolvable, so it has no separate play resolution.
 */
using System;
using System.Collections;

public class StickerEffect_Spider : StickerEffectResource, IOnDrawResolvable
{
    protected int GainHowManyWebs => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_GENERIC_ONDRAWADD", quantity * GainHowManyWebs, "[icon=spiderweb]");
    }

    public override string[] GetKeywords(int quantity)
    {
			return Array.Empty<string>();
    }

    public override string GetCardSubDescription(int quantity)
    {
        return new SpiderWebCounter(Counter.Area.Global).GetDescription(1);
    }

    public IEnumerator OnDraw_Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var counterArea = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
				var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
				// Webs scale linearly: 2 per sticker at quantity 2 adds 4, credited to the same
				// side whose area receives them.
				yield return game.AddCounters(new SpiderWebCounter(counterArea), GainHowManyWebs * quantity, source);
    }
}
