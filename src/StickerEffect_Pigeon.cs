/*
 * Adds one pigeon counter to the resolving side's area. Each sticker beyond the first also steals
 * one candy from the other side, limited to what that side holds. The description switches to the
 * steal text only when the steal is above zero.
 */
using System.Collections;
using Godot;

public class StickerEffect_Pigeon :
    StickerEffectResource, IResolvable
{
    /// <summary>
    /// Fixed at one pigeon, whatever the quantity.
    /// </summary>
    int AddHowManyPigeons => 1;

    public override string GetDescription(int quantity)
    {
        var howManyCandySteal = GetStealHowManyCandy(quantity);
        if (howManyCandySteal > 0)
        {
            return Utu.Tr("STICKER_PIGEON_STEAL",
                AddHowManyPigeons, "[icon=pigeon]",
                howManyCandySteal
            );
        }

        return Utu.Tr(
            "STICKER_GENERIC_ADD", AddHowManyPigeons, "[icon=pigeon]"
        );
    }

    public override string GetCardSubDescription(int quantity)
    {
        var counter = new PigeonCounter(Counter.Area.Global);
        return counter.GetDescription(1);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] { "bloom" };
    }

    private int GetStealHowManyCandy(int quantity)
    {
        // Quantity 1 steals nothing, and quantity 3 steals 2.
        return quantity - 1;
    }
    
    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        var source = GetSource(isPlayer);
        yield return game.AddCounters<PigeonCounter>(
            new PigeonCounter(area), AddHowManyPigeons,
            source, true);

        var howManyCandySteal = GetStealHowManyCandy(quantity);
        if (howManyCandySteal > 0)
        {
            var total = game.GetCandyCount(!isPlayer);
            // Caps the steal at the victim's candy, so a steal of 2 against 1 candy takes 1.
            int stealAmount = Mathf.Min(howManyCandySteal, total);

            // The victim loses the same amount the resolving side gains, so the combined candy
            // total is unchanged.
            yield return game.AddCandy(-stealAmount, !isPlayer);
            yield return game.AddCandy(stealAmount, isPlayer);
        }
    }
}
