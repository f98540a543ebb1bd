using System.Collections;
using System.Collections.Generic;
using Godot;

/// <summary>
/// BaseBall: This at end of turn, get 1 Baseball token. When this card is removed, remove Baseball token.
/// </summary>
public class StickerEffect_BaseBall : StickerEffectResource, IResolvable
{
    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_BASEBALL", quantity);
    }

    public override string GetCardSubDescription(int quantity)
    {
        return new BaseBallCounter(Counter.Area.Global).GetDescription();
    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] { "on remove", "counters" };
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // Counters go to the resolving side's area, one per sticker copy.
        var area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        var source = GetSource(isPlayer);

        yield return game.AddCounters(new BaseBallCounter(area), quantity, source, true);
    }
}
