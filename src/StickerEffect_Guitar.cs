/*
 * Adds streak counters and stars to the resolving side, with both scaled linearly by quantity. The
 * description and Resolve share GetAddHowManyNotes and GetGainHowManyStars, so the displayed
 * values match the applied ones.
 */
using System.Collections;
using Godot;

public class StickerEffect_Guitar : StickerEffectResource, IResolvable
{
    protected int GainHowManyStars => int.Parse(Data.Parameters[0]);
    protected int GainHowManyNotes => int.Parse(Data.Parameters[1]);

    public override string GetDescription(int quantity) => Utu.Tr("STICKER_GENERIC_ADD_GAIN", GetAddHowManyNotes(quantity), "[icon=streak]", GetGainHowManyStars(quantity), "[icon=star]");

    int GetGainHowManyStars(int quantity) => GainHowManyStars * quantity;
    int GetAddHowManyNotes(int quantity) => GainHowManyNotes * quantity;
    public override string[] GetKeywords(int quantity) => new string[] {};
    /// <summary>
    /// The subtext always describes the Player-area streak counter, whichever side holds the card.
    /// </summary>
    public override string GetCardSubDescription(int quantity) => StreakCounter.GetCounterDescription(Counter.Area.Player);

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var source = GetSource(isPlayer);
        // Streaks go to the resolver's own area and are added before the stars.
        yield return game.AddCounters<StreakCounter>(new StreakCounter(isPlayer ? Counter.Area.Player : Counter.Area.Opponent), GetAddHowManyNotes(quantity), source);
        yield return game.AddFav(GetGainHowManyStars(quantity), isPlayer);
    }
}
