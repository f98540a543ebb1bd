/*
 * Loads weighted schedule selection pools from CSV rows, one entry per row, grouped by the pool id
 * in the first column. Each row's event is looked up in GameDb.EventsRepository to copy its unlock
 * requirements, so that repository must be loaded before this one reads its rows.
 */
using System.Collections.Generic;
using Godot;

public class ScheduleSelectionPoolRepository : CSVReader
{
    public struct ScheduleSelectionPoolEntry : IWeight, IUnlock, IId
    {
        public string ScheduleSelectionPoolId;
        public string EventId;
        /// <summary>
        /// Id returns EventId, so pools identify entries by their event.
        /// </summary>
        public string Id => EventId;
        public int Weight { get; set; }
        public string[] UnlockRequirements { get; set; }
        public string[] AnyOneOfUnlockRequirements { get; set; }
    }


    private readonly Dictionary<StringName, Pool<ScheduleSelectionPoolEntry>> _scheduleSelectionPools;

    public ScheduleSelectionPoolRepository()
    {
        _scheduleSelectionPools = new Dictionary<StringName, Pool<ScheduleSelectionPoolEntry>>();
    }

    public Pool<ScheduleSelectionPoolEntry> GetScheduleSelectionPool(StringName scheduleSelectionPoolId)
    {
        // An unknown pool id throws KeyNotFoundException from the dictionary indexer.
        return _scheduleSelectionPools[scheduleSelectionPoolId];
    }

    protected override void ReadLine(string[] line)
    {
        // A row needs a pool id, an event id and a weight; shorter rows are logged and skipped,
        // and extra columns are ignored.
        if (line.Length < 3)
        {
            GD.Print("ScheduleSelectionPoolRepository: invalid line '" + string.Join(",", line) + "'");
            return;
        }
        
        string diffIdentifier = line[0];
        if (!_scheduleSelectionPools.ContainsKey(diffIdentifier))
        {
            _scheduleSelectionPools.Add(diffIdentifier, new Pool<ScheduleSelectionPoolEntry>(diffIdentifier));
        }

        string scheduleSelectionEventId = line[1];
        EventsRepository.EventData evData = GameDb.EventsRepository.GetEventData(scheduleSelectionEventId);
        
        // int.Parse throws on a non-numeric weight column.
        _scheduleSelectionPools[diffIdentifier].AddEntry(new ScheduleSelectionPoolEntry
            {
                ScheduleSelectionPoolId = diffIdentifier,
                EventId = scheduleSelectionEventId,
                Weight = int.Parse(line[2]),
                UnlockRequirements = evData.UnlockRequirements,
                AnyOneOfUnlockRequirements = evData.AnyOneOfUnlockRequirements
            }
        );
    }

    /// <summary>
    /// Drops all pools; entries are added back only through ReadLine.
    /// </summary>
    protected override void Initialize()
    {
        _scheduleSelectionPools.Clear();
    }
}
