/*
 * Adds rose counters, one per copy, to the resolving side's own area. Resolve returns Grant's
 * enumerator rather than yielding it. Grant needs no card, so the same grant can run without a
 * sticker resolving.
 */
using Godot;
using System.Collections;
using System.Collections.Generic;

public partial class StickerEffect_Rose : StickerEffectResource, IResolvable
{
    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_GENERIC_ADD", quantity, "[icon=rose]");
    }

    public override string GetCardSubDescription(int quantity)
    {
        // The sub-description is a global rose counter's text for a single counter.
        return new RoseCounter(Counter.Area.Global).GetDescription(1);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "bloom", "prickly" };
    }

    public override string GetSubLabelType(int total)
    {
        // The sub-label is always the leaf icon, whatever the total.
        return TextIcon.Leaf();
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        return Grant(game, isPlayer, quantity);
    }

    public IEnumerator Grant(Game game, bool isPlayer, int quantity)
    {

        Counter.Area area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        Game.Source source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
        // e.g. quantity 3 adds 3 rose counters, with the resolver as source.
        yield return game.AddCounters<RoseCounter>(new RoseCounter(area), quantity, source, true);
    }
}
