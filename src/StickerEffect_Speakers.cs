/*
 * Turns streak counters into candy for the resolving side, then resets that side's streak.
 */
using System.Collections;

public class StickerEffect_Speakers : StickerEffectResource, IResolvable
{
    protected int GainHowMuchCandy => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_SPEAKERS", quantity * GainHowMuchCandy);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] { KeywordLibrary.ConvertKeyword_Id };
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
	// Counts streak counters in the global area plus the resolving side's own area, leaving out
	// the other side's area.
	var areaFlags = isPlayer ? Counter.AreaFlags.Global | Counter.AreaFlags.Player :
	                        Counter.AreaFlags.Global | Counter.AreaFlags.Opponent;
	var candySpeakerCount = game.GetCounterCountOfType<StreakCounter>(areaFlags);
	// The count is read before the reset below: 2 candy per counter, 3 counters and quantity 1
	// give 6.
	var candyCount = GainHowMuchCandy * candySpeakerCount * quantity;

	    var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
	    // The streak is reset before the candy is added.
	    yield return game.ResetStreak(source);
        yield return game.AddCandy(candyCount, isPlayer: isPlayer);
    }
}
