/*
 * Mushroom sticker: adds one mushroom counter to the resolving side's area, and each copy past the
 * first also gives one candy. The description and Resolve share the same candy helper, so the
 * candy part of the text appears only when candy is gained.
 */
using System.Collections;

public class StickerEffect_Mushroom : StickerEffectResource, IResolvable
{
    int AddHowManyMushrooms
    {
        get { return 1; }
    }

    public override string GetDescription(int quantity)
    {
        int gainHowMuchCandy = GainHowMuchCandy(quantity);
        // With a single copy there is no candy, so the shorter text without the candy clause is
        // used.
        if (gainHowMuchCandy <= 0)
        {
            return Utu.Tr("STICKER_GENERIC_ADD", AddHowManyMushrooms, "[icon=mushroom]");
        }
        return Utu.Tr("STICKER_GENERIC_ADD_GAIN", AddHowManyMushrooms, "[icon=mushroom]", gainHowMuchCandy, "[icon=candy]");
    }

    private static int GainHowMuchCandy(int quantity)
    {
        // Quantity 1 gives 0 candy; quantity 3 gives 2.
        return quantity - 1;
    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] {"counters", "bloom"};
    }

    public override string GetCardSubDescription(int quantity)
    {
        return new MushroomCounter(Counter.Area.Player).GetDescription(1);
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
        yield return game.AddCounters(new MushroomCounter(area), AddHowManyMushrooms, source, true);
        int gainHowMuchCandy = GainHowMuchCandy(quantity);
        // The candy step is skipped for a single copy, matching the shorter description.
        if (gainHowMuchCandy > 0)
        {
            yield return game.AddCandy(gainHowMuchCandy, isPlayer);
        }
    }
}
