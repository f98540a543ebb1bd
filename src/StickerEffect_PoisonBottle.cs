/*
 * Turns stars the card gained into poison counters on the opposing area. One batch of
 * PoisonForEach is added for every ForEveryFavCount stars gained. The number of batches is capped
 * at a limit that grows by one for each extra sticker.
 */
using System.Collections;
using Godot;

public class StickerEffect_PoisonBottle :
    StickerEffectResource, IResolvable
{
    protected int ForEveryFavCount => int.Parse(Data.Parameters[0]);
    protected int PoisonForEach => int.Parse(Data.Parameters[1]);
    protected int UpToHowMany => int.Parse(Data.Parameters[2]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_POISONBOTTLE", PoisonForEach, ForEveryFavCount, GetUpToHowManyTimes(quantity));
    }

    private int GetUpToHowManyTimes(int quantity)
    {
        // The third parameter sets the base number of batches, plus one per extra sticker.
        return UpToHowMany + (quantity - 1);
    }

    public override string GetCardSubDescription(int quantity)
    {
        var counter = new PoisonCounter(Counter.Area.Global);
        return counter.GetDescription(PoisonForEach);
    }

    public override string[] GetKeywords(int quantity)
    {
        return System.Array.Empty<string>();
    }
    
    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var source = GetSource(isPlayer);
        
        var upToHowMany = GetUpToHowManyTimes(quantity);
        // Uses integer division. With ForEveryFavCount 3 and 10 stars gained there are 3 batches,
        // capped at 2 when UpToHowMany is 2 and quantity is 1. With PoisonForEach 2, that gives 4
        // pieces.
        var times = Mathf.Min(
            upToHowMany, card.GetCardResults(game, isPlayer).StarsGained / ForEveryFavCount);

        var pieces = PoisonForEach * times;
        
        // Fewer stars than ForEveryFavCount, or zero stars, adds no poison.
        if (pieces <= 0)
        {
            yield break;
        }

        // Poison goes to the side opposite the resolver, while the source still names the
        // resolver.
        var area = isPlayer ? Counter.Area.Opponent : Counter.Area.Player;
        yield return game.AddCounters<PoisonCounter>(
            new PoisonCounter(area), pieces,
            source, true);
    }
}
