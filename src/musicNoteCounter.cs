/*
 * At the start of a turn, music notes convert one for one into streak counters in the same area.
 * All notes are removed first, and then that many streaks are added on behalf of the owning side.
 * The sub-label shows the streak description for this area.
 */
using System.Collections;
using Godot;

public class MusicNoteCounter : CounterResource, IStartOfTurnResolvable
{
    public MusicNoteCounter(Counter.Area area) : base("MusicNote", area)
    {
    }

    public override CounterResource CreateNew(Counter.Area area)
    {
        return new MusicNoteCounter(area);
    }

    public override string GetDescription(int quantity)
    {
        return GetCounterDescription(quantity);
    }

    public override string GetSubLabel(int quantity)
    {
        return StreakCounter.GetCounterDescription(Area);
    }

    public static string GetCounterDescription(int quantity)
    {
        return Utu.Tr("COUNTER_MUSICNOTE");
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "convert" };
    }

    public IEnumerator StartOfTurnResolvable()
    {
        // The count is captured before the removal because Quantity no longer holds it once
        // AddQuantity has run.
        int count = Quantity;
        yield return AddQuantity(-count);

        Game.Source source = Area == Counter.Area.Player ? Game.Source.Player : Game.Source.Opponent;
        yield return Game.AddCounters<StreakCounter>(new StreakCounter(Area), count, source, true);
    }
}
