/*
 * Marigold sticker: adds marigold counters to the resolving side's area. It counts leaf counters
 * across every area and adds a fixed amount per leaf, plus one per leaf for each extra copy.
 */
using Godot;
using System.Collections;

public class StickerEffect_Marigold : StickerEffectResource, IResolvable
{
    private int AddHowManyPerLeaf
    {
        get { return 3; }
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_MARIGOLD", GetAddHowManyPerLeaf(quantity));
    }

    private int GetAddHowManyPerLeaf(int quantity)
    {
        // With the base of 3 per leaf, quantity 2 gives 4 per leaf.
        return AddHowManyPerLeaf + (quantity - 1);
    }

    public override string GetCardSubDescription(int quantity)
    {
        return new MarigoldCounter(Counter.Area.Global).GetDescription(1);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[0];
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // Counters go to the side that resolved the sticker, not to the global area shown in the
        // sub-description.
        var owner = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        int leafCountForWholeExuberance = GetLeafCounterQuantities(game, Counter.AreaFlags.All);
        var source = GetSource(isPlayer);
        // Example: 5 leaves at quantity 1 give 15 counters. With no leaves, the amount is zero.
        yield return game.AddCounters(new MarigoldCounter(owner), leafCountForWholeExuberance * GetAddHowManyPerLeaf(quantity), source, true);
    }
}
