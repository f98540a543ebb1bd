/*
 * Loads event type rows into a table keyed by id. Each row holds a scene path, a texture path, a
 * tooltip and a scene-transition flag. Scenes are loaded with GD.Load the first time GetScene asks
 * for an id, then kept in a second table so later requests reuse the same PackedScene.
 * PreloadScenes runs that load for every id up front.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Godot;
using System.Linq;

public class EventTypeRepository : CSVReader
{
    public struct EventTypeData
    {
        public string EventTypeId { get; set; }
        public string ScenePath { get; set; }
        public string EventTexturePath { get; set; }
        public string EventTooltip { get; set; }
        public bool ShowSceneTransition { get; set; }
    }
    
    private readonly Dictionary<StringName, EventTypeData> _eventTypes;
    /// <summary>
    /// Loaded scenes by event type id, filled only by GetScene, so it never holds an id that is not
    /// also in _eventTypes.
    /// </summary>
    private readonly Dictionary<StringName, PackedScene> _preloadedScenes;
    
    public EventTypeRepository()
    {
        _eventTypes = new Dictionary<StringName, EventTypeData>();
        _preloadedScenes = new Dictionary<StringName, PackedScene>();
    }

    /// <summary>
    /// Scene paths are produced on enumeration, in dictionary order, with repeated paths kept.
    /// </summary>
    public IEnumerable<string> AllEventScenes => _eventTypes.Values.Select(evt => evt.ScenePath);

    /// <summary>
    /// An unknown id throws KeyNotFoundException from the indexer, and the caller gets a copy of
    /// the struct.
    /// </summary>
    public EventTypeData GetEventType(StringName eventTypeId)
    {
        return _eventTypes[eventTypeId];
    }

    public void PreloadScenes()
    {
        var sw = Stopwatch.StartNew();
        foreach (var record in _eventTypes)
        {
            GetScene(record.Value.EventTypeId);
        }
        GD.Print($"Preloading scenes took {sw.ElapsedMilliseconds}ms");
    }

    /// <summary>
    /// The id lookup comes before the cache check, so an unknown id throws before anything is
    /// loaded. The timing line prints on cached hits too, where it shows the lookup time.
    /// </summary>
    public PackedScene GetScene(StringName eventTypeId)
    {
        var sw = Stopwatch.StartNew();
        var scene = _eventTypes[eventTypeId].ScenePath;
        if (!_preloadedScenes.TryGetValue(eventTypeId, out var packedScene))
        {
            packedScene = GD.Load<PackedScene>(scene);
            _preloadedScenes.Add(eventTypeId, packedScene);
        }

        GD.Print($"Loaded '{scene}' scene in {sw.ElapsedMilliseconds}ms");
        return packedScene;
    }
    
    public string GetSceneName(StringName eventTypeId)
    {
        return _eventTypes[eventTypeId].ScenePath;
    }

    protected override void ReadLine(string[] line)
    {
        // Rows with fewer than five fields are logged and skipped. A repeated id in column 0 makes
        // Add throw, and column 4 must parse as true or false.
        if (line.Length < 5)
        {
            GD.Print("EventTypeRepository: invalid line " + "'" + string.Join(",",line) + "'");
            return;
        }
        
        var path = line[0];
        var scene = line[1];
        _eventTypes.Add(path, new EventTypeData()
        {
            EventTypeId = path,
            ScenePath = scene,
            EventTexturePath = line.Length >= 3 ? line[2] : string.Empty,
            EventTooltip = line[3],
            ShowSceneTransition = bool.Parse(line[4])
        });

    }

    protected override void Initialize()
    {
        _eventTypes.Clear();
    }
}
