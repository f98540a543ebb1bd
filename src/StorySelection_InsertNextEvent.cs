/*
 * Schedules a chosen event right after the active section of the run. Initialize copies the target
 * event's parameters for the subtext, and it must run before SubTextLocalizationParams is read.
 * Run marks the active section so no schedule follows it and inserts a new incomplete section at
 * the next index. For a combat event, Run also picks a random opponent from the event's pool,
 * stores it as JSON, and queues a hidden _CombatReward section after it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using Godot;

public class StorySelection_InsertNextEvent : StorySelection
{
    string[] _subTextLocalizationParameters = null;
    string EventId => Entry.Parameters[0];

    public override string[] SubTextLocalizationParams => _subTextLocalizationParameters;


    public override void Initialize()
    {
        var originEvent = GameDb.EventsRepository.GetEventData(EventId);
        _subTextLocalizationParameters = new string[originEvent.Parameters.Length];
        // The parameters are copied into a new array, so the edit below leaves the event data as
        // it was.
        System.Array.Copy(originEvent.Parameters, _subTextLocalizationParameters, originEvent.Parameters.Length);

        if (originEvent.EventTypeId == "StickerUpgrade")
        {
            // The second value becomes its complement to 100, so a stored 30 shows as 70. This
            // needs at least two parameters, with an integer in the second.
            _subTextLocalizationParameters[1] = (100 - int.Parse(_subTextLocalizationParameters[1])).ToString();
        }
    }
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
            HideInCalendarView = true,
            Day = RunInfo.Day,
            State = CoreLoopSectionState.EState.Incomplete
        };
        // The section is inserted before the type checks. The list holds this same object, so the
        // later edits to it still take effect.
        RunInfo.CoreLoopState.SectionStates.Insert(index + 1, sectionContent);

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
            // A combat event whose pool yields no entry stops the step with an exception.
            if (!GameDb.CombatPoolRepository.GetCombatPool(eventData.PoolId).TryGetRandom(null, null, out var combatPoolEntry))
                throw new System.Exception($"Failed to get opponent");

            sectionContent.AdditionalStateInfoObject = JsonSerializer.Serialize(combatPoolEntry);

            var nextSection = new CoreLoopSectionState
            {
                EventId = "_CombatReward",
                AdditionalStateInfoObject = string.Empty,
                HideInCalendarView = true,
                State = CoreLoopSectionState.EState.Incomplete,
                Day = RunInfo.Day
            };
            // index + 2 puts the reward directly after the inserted combat, giving the order
            // active, combat, reward.
            RunInfo.CoreLoopState.SectionStates.Insert(index + 2, nextSection);
        }

        yield break;
    }
}
