/*
 * Adds quantity parrot counters to the area of the side that resolved it, player or opponent, with
 * a matching source. The sub-description is taken from a global-area parrot counter with an amount
 * of 1, which is used only for text.
 */
using System.Collections;

public class StickerEffect_Parrot :
    StickerEffectResource, IResolvable
{
    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_GENERIC_ADD", quantity, "[icon=parrot]");
    }

    public override string GetCardSubDescription(int quantity)
    {
        var counter = new ParrotCounter(Counter.Area.Global);
        return counter.GetDescription(1);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] { "echo" };
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // Area and source are both chosen by the same isPlayer flag, so the counters always land
        // on the resolving side.
        var area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
        yield return game.AddCounters<ParrotCounter>(
            new ParrotCounter(area), quantity, source,
            true);
    }
}
