/*
 * Adds pterodactylus counters, the first parameter times quantity, to the resolving side's area,
 * with a matching source. The description shows the same product with a size-30 icon, and the
 * sub-description comes from a global counter with an amount of 1.
 */
using System.Collections;
using Godot;

public class StickerEffect_Pterodactylus :
    StickerEffectResource, IResolvable
{
    protected int HowManyPterodactylus => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr(
            "STICKER_GENERIC_ADD", HowManyPterodactylus * quantity, TextIcon.Pterodactylus(30));
    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] { "counters" };
    }

    public override string GetCardSubDescription(int quantity)
    {
        var counter = new PterodactylusCounter(Counter.Area.Global);
        return counter.GetDescription(1);
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;

        var source = GetSource(isPlayer);

        // For example, a parameter of 2 at quantity 3 adds 6 counters to the player area on a
        // player resolve.
        yield return game.AddCounters<PterodactylusCounter>(
            new PterodactylusCounter(area), quantity * HowManyPterodactylus,
            source, true);
    }
}
