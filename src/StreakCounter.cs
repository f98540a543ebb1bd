/*
 * Counter for a player-side or opponent-side streak. Its text depends only on its area, never on
 * quantity.
 */
using System;
using Godot;
using static Counter;

public class StreakCounter : CounterResource
{
    public StreakCounter(Area area) : base("Streak", area)
    {
    }

    public override CounterResource CreateNew(Area area)
    {
        return new StreakCounter(area);
    }

    public override string GetDescription(int quantity)
    {
        return GetCounterDescription(Area);
    }

    public override string[] GetKeywords(int quantity)
    {
        return Array.Empty<string>();
    }

    public static string GetCounterDescription(Area area)
    {
        if (area == Area.Player)
        {
            return Utu.Tr("COUNTER_STREAK_PLAYER");
        }

        if (area == Area.Opponent)
        {
            return Utu.Tr("COUNTER_STREAK_OPPONENT");
        }
        else
        {
            // Any area other than Player or Opponent, such as Global, throws here. GetDescription
            // passes that through, so a Global streak cannot be described.
            throw new NotImplementedException();
        }
    }
}
