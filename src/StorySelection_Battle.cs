/*
 * Turns the current schedule section into a fight followed by a reward step. It draws a random
 * combat entry from the pool named by the event data. It then inserts two new sections right after
 * the active one: first the combat, with the drawn entry stored as JSON, then the reward step. It
 * asks the scene tree to rebuild the day schedule.
 */
using Godot;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;

public partial class StorySelection_Battle : StorySelection
{
    string CombatId => Entry.Parameters[0];

    public override IEnumerator Run()
    {
        CoreLoopSectionState state;
        RunInfo.CoreLoopState.TryGetActiveSectionState(out state);

        // Stops the schedule from showing after this section, since the inserted combat follows
        // straight away.
        state.DontShowScheduleAfter = true;   
        int currentIdx = RunInfo.CoreLoopState.SectionStates.IndexOf(state);

        var data = GameDb.EventsRepository.GetEventData(CombatId);
        var pool = GameDb.CombatPoolRepository.GetCombatPool(data.PoolId);

        // An empty or failing pool aborts the whole selection with an exception instead of
        // inserting a combat with no entry.
        if(!pool.TryGetRandom(null, null, out var entry))
        {
            throw new Exception("Failed to get combat entry");
        }

        // With the active section at index 3, the combat goes to index 4 and the reward to index
        // 5. This keeps the reward right after the fight.
        RunInfo.CoreLoopState.SectionStates.Insert(currentIdx+1, new CoreLoopSectionState() 
        { 
            EventId = CombatId,
            AdditionalStateInfoObject = JsonSerializer.Serialize(entry),
            HideInCalendarView = true,
            State = CoreLoopSectionState.EState.Incomplete,
            Day = RunInfo.Day
        });

        var combatRewardState = new CoreLoopSectionState()
        {
            EventId = "_CombatReward",
            AdditionalStateInfoObject = string.Empty,
            HideInCalendarView = true,
            State = CoreLoopSectionState.EState.Incomplete,
            Day = RunInfo.Day
        };
         RunInfo.CoreLoopState.SectionStates.Insert(currentIdx+2, combatRewardState);

        //Need to run through the remaining selection entries before we move to the new battle
        Story.GetTree().Root.PropagateNotification(UtuNotifications.DayScheduleChanged);
        yield break;
    }
}
