/*
 * Builds and holds the calendar of a run as a flat list of section states, taken in order from the
 * core loop repository's sections. Initialize resets the counters and repeats TryGenerateNext
 * until the repository index passes the end. A run of consecutive schedule-selection sections
 * becomes one state that carries two rolled alternative calendars, and every other section becomes
 * a single state, with combat opponents rolled up front. The Try...SectionState queries find the
 * run's position from the first state still marked Incomplete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Godot;

public class CoreLoopState
{
    [JsonInclude]
    public List<CoreLoopSectionState> SectionStates {  get; private set; }

    /// <summary>
    /// Index of the next core loop section to consume. Both TryGenerateNextScheduleSelection and
    /// TryGenerateNextSection advance it, and Load does not restore it.
    /// </summary>
    [JsonIgnore]
    private int _nextCoreLoopIndex;

    /// <summary>
    /// Counts, per event id, the events already committed in this run.
    /// GenerateCoreLoopSectionStates checks these counts against each event's LimitPerRun and adds
    /// to them for every calendar it returns.
    /// </summary>
    private Dictionary<string, int> _eventCounts;

    public void Initialize()
    {
        _nextCoreLoopIndex = 0;

        SectionStates ??= new List<CoreLoopSectionState>();
        SectionStates.Clear();

        _eventCounts ??= new Dictionary<string, int>();
        _eventCounts.Clear();

        GenerateAllStates();
    }

    public bool IsRunCompleted()
    {
        // Reward states are ignored, so a run whose only open states are _CombatReward entries
        // counts as completed.
        return !SectionStates.Any(s => s.State == CoreLoopSectionState.EState.Incomplete && s.EventId != "_CombatReward");
    }

    public bool IsBossDay(int day)
    {
        return GetScheduleOfTheDay(day).Any(s => s.EventId.StartsWith("Boss"));
    }

    public IEnumerable<CoreLoopSectionState> GetScheduleOfTheDay(int day)
    {
        for (var i = 0; i < SectionStates.Count; i++)
        {
            var state = SectionStates[i];
            if (state.Day == day)
            {
                yield return state;
            }
        }
    }

    /// <summary>
    /// The active section is the first Incomplete state in list order.
    /// </summary>
    public bool TryGetActiveSectionState(out CoreLoopSectionState state)
    {
        for (var i = 0; i < SectionStates.Count; i++)
        {
            var checkingState = SectionStates[i];
            if(checkingState.State != CoreLoopSectionState.EState.Incomplete)
            {
                continue;
            }

            state = checkingState;
            return true;
        }

        state = null;
        return false;
    }

    /// <summary>
    /// Returns the state just before the first Incomplete state at index 1 or later. For [Complete,
    /// Complete, Incomplete] the loop reaches i = 2 and returns index 1. When every state from
    /// index 1 on is complete, the last state is returned, and with fewer than two states nothing
    /// is found.
    /// </summary>
    public bool TryGetPreviousSectionState(out CoreLoopSectionState state)
    {
        for (var i = 1; i < SectionStates.Count; i++)
        {
            var checkingState = SectionStates[i];
            if (i + 1 == SectionStates.Count && checkingState.State != CoreLoopSectionState.EState.Incomplete)
            {
                state = checkingState;
                return true;
            }

            if (checkingState.State != CoreLoopSectionState.EState.Incomplete)
            {
                continue;
            }

            state = SectionStates[i - 1];
            return true;
        }

        state = null;
        return false;
    }

    /// <summary>
    /// Returns the state right after the first Incomplete state, checking every index except the
    /// last. For [Complete, Incomplete, Incomplete] the loop stops at i = 1 and returns index 2; if
    /// only the last state is Incomplete, nothing is found.
    /// </summary>
    public bool TryGetNextSectionState(out CoreLoopSectionState state)
    {
        for (var i = 0; i < SectionStates.Count - 1; i++)
        {
            var checkingState = SectionStates[i];
            if (i - 1 == SectionStates.Count && checkingState.State != CoreLoopSectionState.EState.Incomplete)
            {
                state = checkingState;
                return true;
            }

            if (checkingState.State != CoreLoopSectionState.EState.Incomplete)
            {
                continue;
            }

            state = SectionStates[i+1];
            return true;
        }

        state = null;
        return false;
    }

    /// <summary>
    /// Adds the states for the next step of the core loop and reports whether any section was left.
    /// A schedule-selection group is tried first, because that attempt leaves the index unchanged
    /// when the next section is not a selection, so TryGenerateNextSection can then consume it.
    /// </summary>
    public bool TryGenerateNext(out CoreLoopRepository.CoreLoopSection? section, out List<CoreLoopRepository.CoreLoopSection> selection)
    {
        section = null;
        selection = null;
        
        if (TryGenerateNextScheduleSelection(out selection))
        {
            var selection1States = GenerateCoreLoopSectionStates(selection, out var opponentNames);

            var rolledEvents = selection1States.Select(o => o.EventId).ToArray();

            // The second calendar is rolled again while its first opponent matches the first
            // calendar's first opponent, or while its events match the first calendar position by
            // position.
            var selection2States = GenerateCoreLoopSectionStates(selection, out var _, rolledEvents, opponentNames?.FirstOrDefault());
            var day = selection.First().Day;
            var state = new CoreLoopSectionState
            {
                EventId           = EventTypes.ScheduleSelection,
                HideInCalendarView  = false,
                AdditionalStateInfoObject = JsonSerializer.Serialize(new ScheduleSelection.AdditionalData
                {
                    Selection1SectionStates = selection1States,
                    Selection2SectionStates = selection2States
                }),
                Day = day,
                State             = CoreLoopSectionState.EState.Incomplete
            };

            SectionStates.Add(state);
            return true;
        }
        
        if (TryGenerateNextSection(out section))
        {
            var state = new CoreLoopSectionState
            {
                EventId             =  section.Value.EventId,
                AdditionalStateInfoObject = string.Empty,
                HideInCalendarView  = false,
                Day                 = section.Value.Day,
                State               = CoreLoopSectionState.EState.Incomplete
            };
            
            SectionStates.Add(state);
            
            var eventData = GameDb.EventsRepository.GetEventData(section.Value.EventId);
            // A story event on day 19 is hidden and also sets DontShowScheduleAfter, while a
            // starter pack choice is only hidden.
            if (eventData.EventTypeId == EventTypes.Story && state.Day == 19)
            {
                state.HideInCalendarView = true;
                state.DontShowScheduleAfter = true;
            }
            else if (eventData.EventTypeId == EventTypes.ChooseStarterPack)
                state.HideInCalendarView = true;
            else if(eventData.EventTypeId == EventTypes.Combat)
            {
                // The opponent is fixed and stored as JSON now, at generation time, and not when
                // the section is played.
                if (!GameDb.CombatPoolRepository.GetCombatPool(eventData.PoolId).TryGetRandom(null, null, out var combat))
                    throw new Exception("Failed to get opponent");
                    
                state.AdditionalStateInfoObject = JsonSerializer.Serialize(combat);
                // A hidden _CombatReward state on the same day follows the combat only when the
                // combat has a reward pool id or a positive coin reward.
                if(!String.IsNullOrEmpty(combat.FixedRewardPoolId) || !String.IsNullOrEmpty(combat.RandomRewardPoolId) || combat.CoinReward > 0)
                {
                    var combatReward = new CoreLoopSectionState
                    {
                        EventId = "_CombatReward",
                        AdditionalStateInfoObject = string.Empty,
                        HideInCalendarView = true,
                        State = CoreLoopSectionState.EState.Incomplete,
                        Day = section.Value.Day
                    };
                    
                    SectionStates.Add(combatReward);
                }
            }
            
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Collects the longest run of consecutive ScheduleSelection sections starting at the index,
    /// advancing past each one. With sections [Selection, Selection, Combat] at index 0, it returns
    /// both selections and leaves the index at 2.
    /// </summary>
    private bool TryGenerateNextScheduleSelection(out List<CoreLoopRepository.CoreLoopSection> eventIds)
    {
        var watch = System.Diagnostics.Stopwatch.StartNew();
        if (GameDb.CoreLoopRepository.GetCoreLoopLength <= _nextCoreLoopIndex)
        {
            eventIds = null;
            return false;
        }
        
        var section = GameDb.CoreLoopRepository.GetCoreLoopSection(_nextCoreLoopIndex);
        var mainEvent = GameDb.EventsRepository.GetEventData(section.EventId);
        if (mainEvent.EventTypeId == EventTypes.ScheduleSelection)
        {
            var coreLoops = new List<CoreLoopRepository.CoreLoopSection> { section };
            _nextCoreLoopIndex++;
            
            for (var i = _nextCoreLoopIndex; i < GameDb.CoreLoopRepository.GetCoreLoopLength; i++)
            {
                var checkSection = GameDb.CoreLoopRepository.GetCoreLoopSection(i);
                var checkEventData = GameDb.EventsRepository.GetEventData(checkSection.EventId);
                if (checkEventData.EventTypeId != EventTypes.ScheduleSelection)
                    break;
                
                coreLoops.Add(checkSection);
                _nextCoreLoopIndex++;
            }

            eventIds = coreLoops;

            return true;
        }

        eventIds = null;
        return false;
    }

    private bool TryGenerateNextSection(out CoreLoopRepository.CoreLoopSection? section)
    {
        if (_nextCoreLoopIndex >= GameDb.CoreLoopRepository.GetCoreLoopLength)
        {
            section = null;
            return false;
        }
        
        section = GameDb.CoreLoopRepository.GetCoreLoopSection(_nextCoreLoopIndex);
        _nextCoreLoopIndex++;
        return true;
    }


    /// <summary>
    /// Reports whether a rolled calendar repeats the previous one and must be rolled again. With no
    /// previous calendar there is never a repeat. A matching non-empty opponent name counts as a
    /// repeat by itself; otherwise every rolled event must match the previous calendar at the same
    /// position, so rolled [A, B] repeats [A, B, C] but not [B, A].
    /// </summary>
    private static bool AreEqualCalendars(List<CoreLoopSectionState> rolledEvents, string[] calendar, string rolledOpponent, string calendarOpponent)
    {
        if (calendar == null)
            return false;

        if (!string.IsNullOrEmpty(rolledOpponent))
            if (rolledOpponent == calendarOpponent)
                return true;
        
        var matches = 0;
        // Indexes the calendar by rolled position; rolled positions past the calendar's end never
        // match.
        for (var i = 0; i < rolledEvents.Count; i++)
            if (i < calendar.Length && rolledEvents[i].EventId == calendar[i])
                matches++;

        return matches == rolledEvents.Count;
    }
    
    /// <summary>
    /// Rolls one candidate calendar from the selection sections and returns its combat opponent
    /// names in order, or null when no combat was rolled. The whole calendar is rolled again while
    /// AreEqualCalendars reports a repeat of previousCalendar or previousOpponent.
    /// </summary>
    public CoreLoopSectionState[] GenerateCoreLoopSectionStates(List<CoreLoopRepository.CoreLoopSection> selectionEvents, out string[] opponentNames, string[]? previousCalendar = null, string? previousOpponent = null)
    {
        var selectedEvents = new List<CoreLoopSectionState>();
        List<string> newNames = null;
        Dictionary<string, int> countRolledInSchedule = new Dictionary<string, int>();
        do
        {
            selectedEvents.Clear();
            newNames?.Clear();
            countRolledInSchedule?.Clear();
            
            foreach (var sel in selectionEvents)
            {
                // The roll runs from 1 to 100 and the section is kept when the roll is not above
                // Chance0100: a value of 30 keeps rolls 1 through 30, and 0 always drops the
                // section.
                var percentChanceToExist = sel.Chance0100;
                var rollValue = RunInfo.RNG.RandiRange(1, 100);
                if (rollValue > percentChanceToExist)
                    continue;

                var eventData = GameDb.EventsRepository.GetEventData(sel.EventId);
                if (eventData.EventTypeId != EventTypes.ScheduleSelection)
                    throw new Exception($"Event ('{sel.EventId} - {eventData.EventTypeId}') is not of event type '{EventTypes.ScheduleSelection}'");
                
                var scheduleEventPool = GameDb.ScheduleSelectionPoolRepository.GetScheduleSelectionPool(eventData.PoolId);
                ScheduleSelectionPoolRepository.ScheduleSelectionPoolEntry eventToAdd;

                // An event is drawn again while its count in this calendar plus its committed
                // count has reached LimitPerRun. With a limit of 2 and one use already committed,
                // the first draw passes at 0 + 1, but a second draw in the same calendar fails at
                // 1 + 1.
                do
                {
                    if (!scheduleEventPool.TryGetRandom(null, null, out eventToAdd))
                        throw new Exception("Failed to roll an event");
                    
                    countRolledInSchedule.TryAdd(eventToAdd.EventId, 0);
                    _eventCounts.TryAdd(eventToAdd.EventId, 0);
                } while(countRolledInSchedule[eventToAdd.EventId] + _eventCounts[eventToAdd.EventId] >= GameDb.EventsRepository.GetEventData(eventToAdd.EventId).LimitPerRun);
                
                countRolledInSchedule[eventToAdd.EventId]++;
                
                var entry = new CoreLoopSectionState
                {
                    EventId             = eventToAdd.EventId,
                    AdditionalStateInfoObject = string.Empty,
                    Day                 = sel.Day,
                    State               = CoreLoopSectionState.EState.Incomplete
                };

                var eventRollData = GameDb.EventsRepository.GetEventData(eventToAdd.EventId);
                if (eventRollData.EventTypeId == EventTypes.Combat)
                {
                    newNames ??= new List<string>();
                    if (!GameDb.CombatPoolRepository.GetCombatPool(eventRollData.PoolId).TryGetRandom(null, null, out var combat))
                        throw new Exception("Failed to get opponent");

                    // Only the opponent's name is kept for the repeat check, and the rolled combat
                    // goes into the entry as JSON.
                    var opponent = GameDb.OpponentRepository.GetOpponent(combat.OpponentId);
                    entry.AdditionalStateInfoObject = JsonSerializer.Serialize(combat);
                    newNames.Add(opponent.Name);
                }
                    
                selectedEvents.Add(entry);
            }
        } while (AreEqualCalendars(selectedEvents, previousCalendar, newNames?.FirstOrDefault(), previousOpponent));
        
        opponentNames = newNames?.ToArray();

        // Counts are committed only for the calendar that is finally returned, because each
        // rejected attempt's per-calendar counts are cleared when the loop starts again.
        foreach (var sel in selectedEvents)
        {
            _eventCounts[sel.EventId]++;
        }
        
        return selectedEvents.ToArray();
    }
    
    /// <summary>
    /// Afterwards a trailing _CombatReward state is dropped. At least one state must exist by then,
    /// because Last throws on an empty list.
    /// </summary>
    private void GenerateAllStates()
    {
        while (TryGenerateNext(out var _, out var _))
        {}

        var lastItem = SectionStates.Last();
        if (lastItem.EventId == "_CombatReward")
            SectionStates.Remove(lastItem);
        
        GD.Print($"CoreLoopLength: {GameDb.CoreLoopRepository.GetCoreLoopLength}");
    }
    
    /// <summary>
    /// Replaces only SectionStates; _nextCoreLoopIndex and the event counts keep their current
    /// values.
    /// </summary>
    public void Load(string data)
    {
        SectionStates = JsonSerializer.Deserialize<List<CoreLoopSectionState>>(data);
    }

    public override string ToString()
    {
        return JsonSerializer.Serialize(SectionStates, new JsonSerializerOptions
        {
            WriteIndented = true
        });
    }
}
