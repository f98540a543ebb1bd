/*
 * Microphone sticker: cashes in the streak for fav. It pays a per-counter amount, plus one for
 * each extra copy, for every streak counter in the global area or the resolving side's area, then
 * resets the streak.
 */
using Godot;
using System.Collections;

public class StickerEffect_Microphone : StickerEffectResource, IResolvable
{
    protected int GainHowManyStars
    {
        get { return int.Parse(this.Data.Parameters[0]); }
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_MICROPHONE", GetHowManyStars(quantity));
    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] {"convert"};
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var side = isPlayer ? Counter.AreaFlags.Player : Counter.AreaFlags.Opponent;
        // Example: 4 streak counters at 2 stars each give 8.
        var starCount = GetHowManyStars(quantity) * game.GetCounterCountOfType<StreakCounter>(Counter.AreaFlags.Global | side);
        var source = GetSource(isPlayer);
        // The reset comes after the count and before fav is added, so the earlier count is what
        // pays.
        yield return game.ResetStreak(source);
        yield return game.AddFav(starCount, isPlayer);
    }

    private int GetHowManyStars(int quantity)
    {
        return GainHowManyStars + (quantity - 1);
    }
}
