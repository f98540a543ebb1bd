/*
 * At the end of each turn, quest counters give their owner fav equal to quantity times the first
 * data parameter; for example, 2 quests at 3 stars give 6. Nothing here removes the quests, so the
 * payout repeats on every turn while they remain.
 */
using System;
using System.Collections;
using Godot;

public class QuestCounter : CounterResource, IEndOfTurnResolvable
{
    public QuestCounter(Counter.Area area = Counter.Area.Global) : base("Quest", area)
    {
    }

    public override CounterResource CreateNew(Counter.Area area)
    {
        return new QuestCounter(area);
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("COUNTER_QUEST", new object[] { HowManyStars });
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { };
    }

    int HowManyStars => Int32.Parse(Data.Parameters[0]);

    public IEnumerator EndOfTurnResolve()
    {
        if (Area == Counter.Area.Global)
        {
            throw new NotImplementedException();
        }

        bool isPlayer = Area == Counter.Area.Player;

        yield return Game.AddFav(Quantity * HowManyStars, isPlayer, true);
    }
}
