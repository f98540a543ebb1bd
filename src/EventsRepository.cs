/*
 * Reads event rows into a table keyed by event id and answers lookups on it. Each row's columns
 * become an EventData holding run limit, unlock requirement lists, event type, optional scene,
 * texture and tooltip overrides, pool id and extra parameters. The repository methods index the
 * table directly. EventData's Try methods treat a blank override column as "no override".
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public class EventsRepository : CSVReader
{
    private readonly Dictionary<StringName, EventData> _events;

    public EventsRepository()
    {
        _events = new Dictionary<StringName, EventData>();
    }

    /// <summary>
    /// Unlike HasEventData, this indexes the table directly, so an unknown id throws instead of
    /// returning false.
    /// </summary>
    public bool TryGetSceneOverride(StringName eventId, out PackedScene scene)
    {
        var evt = _events[eventId];
        return evt.TryGetSceneOverride(out scene);
    }

    /// <summary>
    /// Yields only non-blank override paths, lazily and in table order, and may repeat a path that
    /// several events share.
    /// </summary>
    public IEnumerable<string> GetAllSceneOverrides()
    {
        foreach (var data in _events.Values)
        {
            if (!string.IsNullOrEmpty(data.SceneOverride) && !string.IsNullOrWhiteSpace(data.SceneOverride))
            {
                yield return data.SceneOverride;
            }
        }
    }

    public bool HasEventData(StringName eventId)
    {
        return _events.ContainsKey(eventId);
    }

    public EventData GetEventData(StringName eventId)
    {
        return _events[eventId];
    }

    protected override void ReadLine(string[] line)
    {
        // Rows need at least the nine fixed columns; shorter ones are logged and skipped.
        if (line.Length < 9)
        {
            GD.Print("EventsRepository: invalid line " + "'" + string.Join(",",line) + "'");
            return;
        }

        // Columns from index 9 on are extra parameters. Blank ones are dropped, so a row ending
        // "x,,y" gives two parameters.
        var parameters = new List<string>();
        for (var i = 9; i < line.Length; ++i)
        {
            var result = line[i];
            if (!string.IsNullOrEmpty(result) && !string.IsNullOrWhiteSpace(result))
            {
                parameters.Add(result);
            }
        }

        var path = line[0];
        // A blank limit column becomes int.MaxValue. Requirement columns split on ';' and drop
        // empty pieces, so "a;;b" gives ["a","b"]. A repeated id makes Add throw.
        _events.Add(path, new EventData()
        {
            EventId = path,
            LimitPerRun = !string.IsNullOrEmpty(line[1].Trim()) ? int.Parse(line[1]) : int.MaxValue,
            UnlockRequirements = line[2].Split(";").Where(e => !string.IsNullOrEmpty(e)).ToArray(),
            AnyOneOfUnlockRequirements = line[3].Split(";").Where(e => !string.IsNullOrEmpty(e)).ToArray(),
            EventTypeId = line[4],
            SceneOverride = line[5],
            EventTexturePath = line[6],
            PoolId = line[7],
            EventTooltip = line[8],
            Parameters  = parameters.ToArray()
        });
    }

    protected override void Initialize()
    {
        _events.Clear();
    }

    /// <summary>
    /// One event row; the id also serves as Id for the IId interface.
    /// </summary>
    public class EventData : IUnlock, IId
    {
        public string EventId;
        public int LimitPerRun;
        public string EventTypeId;
        public string SceneOverride;
        public string EventTexturePath;
        public string PoolId;
        public string  EventTooltip;
        public string[] Parameters;
        
        public string Id => EventId;
        public string[] UnlockRequirements { get; set; }
        public string[] AnyOneOfUnlockRequirements { get; set; }
        
        /// <summary>
        /// Returns false with a null scene when the column is blank. Otherwise it calls GD.Load
        /// again on every call, with no caching here.
        /// </summary>
        public bool TryGetSceneOverride(out PackedScene scene)
        {
            if (string.IsNullOrEmpty(SceneOverride) || string.IsNullOrWhiteSpace(SceneOverride))
            {
                scene = null;
                return false;
            }

            scene = GD.Load<PackedScene>(SceneOverride);
            return true;
        }
        
        /// <summary>
        /// Follows the same blank-means-false rule as the scene override, loading the texture on
        /// each call.
        /// </summary>
        public bool TryLoadOverrideEventTexture(out Texture2D result)
        {
            if (string.IsNullOrEmpty(EventTexturePath) || string.IsNullOrWhiteSpace(EventTexturePath))
            {
                result = null;
                return false;
            }

            result = GD.Load<Texture2D>(EventTexturePath);
            return true;
        }

        public bool TryGetOverrideEventTooltip(out string result)
        {
            if (string.IsNullOrEmpty(EventTooltip) || string.IsNullOrWhiteSpace(EventTooltip))
            {
                result = null;
                return false;
            }

            result = EventTooltip;
            return true;
        }
    }
}
