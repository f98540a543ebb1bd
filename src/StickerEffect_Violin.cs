/*
 * Turns the current streak into music notes. It counts streak counters in the global area plus the
 * resolving side's own area, resets that side's streak, then adds notes to that side.
 */
using Godot;
using System.Collections;

public partial class StickerEffect_Violin : StickerEffectResource, IResolvable
{
	protected int GainHowManyNotes => int.Parse(Data.Parameters[0]);
	protected int GainHowManyNotesPerCombo => int.Parse(Data.Parameters[1]);

	public override string GetDescription(int quantity)
	{
        // The description shows only the per-streak amount times quantity, not the flat base.
        return Utu.Tr("STICKER_VIOLIN", quantity * GainHowManyNotesPerCombo);
    }
	
	public override string[] GetKeywords(int quantity)
	{
		return new string[] { "convert" };
	}

	public override string GetCardSubDescription(int quantity)
	{
		return MusicNoteCounter.GetCounterDescription(1);
    }

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		var flags = isPlayer ? Counter.AreaFlags.Global | Counter.AreaFlags.Player : Counter.AreaFlags.Global | Counter.AreaFlags.Opponent;
		// With a base of 1, 2 per streak, 3 streak counters and quantity 2, the result is (1 + 6)
		// * 2 = 14. The count is taken before ResetStreak runs below.
		var noteCount = (GainHowManyNotes + (GainHowManyNotesPerCombo * game.GetCounterCountOfType<StreakCounter>(flags))) * quantity;
		var area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
		var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
        yield return game.ResetStreak(source);
        yield return game.AddCounters<MusicNoteCounter>(new MusicNoteCounter(area), noteCount, source);
    }
}
