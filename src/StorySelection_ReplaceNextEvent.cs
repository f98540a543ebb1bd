/*
 * Overwrites the section that follows the active one with an incomplete section for the event in
 * parameter 0. The new section is hidden in the calendar view for a story event on a boss day or
 * for a starter-pack choice. For a combat event, it stores a random opponent from the event's pool
 * as JSON and adds a hidden _CombatReward section.
 */
using System;
using System.Collections;
using System.Text.Json;

public class StorySelection_ReplaceNextEvent : StorySelection
{
    string EventId => Entry.Parameters[0];

    public override IEnumerator Run()
    {
        RunInfo.CoreLoopState.TryGetActiveSectionState(out var currentEventState);
        currentEventState.DontShowScheduleAfter = true;
        var index = RunInfo.CoreLoopState.SectionStates.IndexOf(currentEventState);

        var eventData = GameDb.EventsRepository.GetEventData(EventId);

        var sectionContent = new CoreLoopSectionState
        {
            EventId = EventId,
            AdditionalStateInfoObject = string.Empty,
            HideInCalendarView = false,
            Day = RunInfo.Day,
            State = CoreLoopSectionState.EState.Incomplete
        };


        if (eventData.EventTypeId == EventTypes.Story && RunInfo.CoreLoopState.IsBossDay(RunInfo.Day))
        {
            sectionContent.HideInCalendarView = true;
        }
        else if (eventData.EventTypeId == EventTypes.ChooseStarterPack)
        {
            sectionContent.HideInCalendarView = true;
        }
        else if (eventData.EventTypeId == EventTypes.Combat)
        {
            if (!GameDb.CombatPoolRepository.GetCombatPool(eventData.PoolId).TryGetRandom(null, null, out var combatPoolEntry))
                throw new System.Exception($"Failed to get opponent");
            sectionContent.AdditionalStateInfoObject = JsonSerializer.Serialize(combatPoolEntry);

            var nextSection = new CoreLoopSectionState()
            {
                EventId = "_CombatReward",
                AdditionalStateInfoObject = string.Empty,
                HideInCalendarView = true,
                State = CoreLoopSectionState.EState.Incomplete,
                Day = RunInfo.Day
            };
            // The reward is inserted before the overwrite, so index + 1 still holds the old next
            // section when it is replaced.
            RunInfo.CoreLoopState.SectionStates.Insert(index + 2, nextSection);
        }

        // This replaces the old next section, which gives active, combat, reward. A section must
        // already follow the active one, or this indexer throws.
        RunInfo.CoreLoopState.SectionStates[index + 1] = sectionContent;
        yield break;
    }
}
