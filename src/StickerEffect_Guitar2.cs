/*
 * Repeats the effect once per quantity. Each pass grants base stars plus a bonus for every streak
 * counter in the global area and the resolver's area, then adds one streak. Because of this, later
 * repeats pay more.
 */
using System.Collections;
using Godot;

public class StickerEffect_Guitar2 : StickerEffectResource, IResolvable
{
    protected int GainHowManyStars => int.Parse(Data.Parameters[0]);
    protected int GainHowManyStarsPerCombo => int.Parse(Data.Parameters[1]);

    /// <summary>
    /// Quantity 1 uses the plain text, quantity 2 the repeat-once text, and a larger quantity
    /// passes the extra repeat count, quantity - 1.
    /// </summary>
    public override string GetDescription(int quantity)            {
        if (quantity > 2)
            return Utu.Tr("STICKER_GUITAR_REPEAT", GainHowManyStars, GainHowManyStarsPerCombo, quantity - 1);
        if (quantity == 2)
            return Utu.Tr("STICKER_GUITAR_REPEATONCE", GainHowManyStars, GainHowManyStarsPerCombo);
        return Utu.Tr("STICKER_GUITAR", GainHowManyStars, GainHowManyStarsPerCombo);
    }
    public override string[] GetKeywords(int quantity)
    {
        if (quantity <= 1)
            return new string[] {};
        return new string[] {"repeat"};
    }
    public override string GetCardSubDescription(int quantity) => StreakCounter.GetCounterDescription(Counter.Area.Player);

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var source = GetSource(isPlayer);
        for (int i = 0; i < quantity; i++)
        {
            // The streak count is read again on each pass, so it includes the streak added by the
            // previous pass. With base 1, combo 1, 2 streaks and quantity 2, the passes pay 3 and
            // then 4.
            var starsToAddForCombo = GainHowManyStars + (GainHowManyStarsPerCombo * game.GetCounterCountOfType<StreakCounter>(
                isPlayer ? Counter.AreaFlags.Global | Counter.AreaFlags.Player : Counter.AreaFlags.Global | Counter.AreaFlags.Opponent));
            yield return game.AddFav(starsToAddForCombo, isPlayer);
            yield return game.AddCounters<StreakCounter>(new StreakCounter(isPlayer ? Counter.Area.Player : Counter.Area.Opponent), 1, source);
        }
    }
}
