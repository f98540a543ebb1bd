using Xunit;
using EState = CoreLoopSectionState.EState;

public class CoreLoopStateTests
{
    private static CoreLoopState Schedule(params (string EventId, int Day, EState State)[] sections)
    {
        var loop = new CoreLoopState();
        // Starts from an empty list, so only the listed sections exist.
        loop.Load("[]");
        foreach (var (eventId, day, state) in sections)
            loop.SectionStates.Add(new CoreLoopSectionState { EventId = eventId, Day = day, State = state, AdditionalStateInfoObject = string.Empty });
        return loop;
    }

    [Fact]
    public void SavedText_LoadsBackTheSameSchedule()
    {
        var saved = Schedule(("Story-Park", 1, EState.CompletedOrWin), ("Combat-1", 2, EState.Incomplete));
        saved.SectionStates[1].AdditionalStateInfoObject = "{\"OpponentId\":\"Elias\"}";
        saved.SectionStates[1].HideInCalendarView = true;
        saved.SectionStates[1].DontShowScheduleAfter = true;

        var loaded = new CoreLoopState();
        // Round trip: the text from ToString must load back to equal data.
        loaded.Load(saved.ToString());

        Assert.Equal(2, loaded.SectionStates.Count);
        var combat = loaded.SectionStates[1];
        Assert.Equal(("Combat-1", 2, EState.Incomplete), (combat.EventId, combat.Day, combat.State));
        Assert.Equal("{\"OpponentId\":\"Elias\"}", combat.AdditionalStateInfoObject);
        Assert.True(combat.HideInCalendarView);
        Assert.True(combat.DontShowScheduleAfter);
        Assert.True(loaded.TryGetActiveSectionState(out var active));
        Assert.Equal("Combat-1", active.EventId);
    }

    [Fact]
    public void ActiveAndPreviousSection_FollowCompletionOrder()
    {
        var loop = Schedule(("Combat-1", 1, EState.CompletedOrWin), ("_CombatReward", 1, EState.Incomplete), ("Story-Park", 2, EState.Incomplete));

        // The reward screen takes its opponent from the combat just before it.
        Assert.True(loop.TryGetActiveSectionState(out var active));
        Assert.Equal("_CombatReward", active.EventId);
        // Previous is the section just before the active one.
        Assert.True(loop.TryGetPreviousSectionState(out var previous));
        Assert.Equal("Combat-1", previous.EventId);

        active.State = EState.CompletedOrWin;
        // Skipped ends a section just as a win does.
        loop.SectionStates[2].State = EState.Skipped;
        Assert.False(loop.TryGetActiveSectionState(out _));
        // With nothing active, previous is the last section, skipped or not.
        Assert.True(loop.TryGetPreviousSectionState(out previous));
        Assert.Equal("Story-Park", previous.EventId);
    }

    [Fact]
    public void RunCompletionAndBossDays()
    {
        var loop = Schedule(("Story-Park", 6, EState.CompletedOrWin), ("Boss-1", 7, EState.CompletedOrWin), ("_CombatReward", 7, EState.Incomplete));

        // A reward left open after the last fight does not keep the run going.
        Assert.True(loop.IsRunCompleted());
        Assert.True(loop.IsBossDay(7));
        Assert.False(loop.IsBossDay(6));
        // Both day-7 sections count: Boss-1 and the open _CombatReward.
        Assert.Equal(2, System.Linq.Enumerable.Count(loop.GetScheduleOfTheDay(7)));

        loop.SectionStates.Add(new CoreLoopSectionState { EventId = "Story-Beach", Day = 8, State = EState.Incomplete });
        // Any later incomplete section reopens the run.
        Assert.False(loop.IsRunCompleted());
    }
}
