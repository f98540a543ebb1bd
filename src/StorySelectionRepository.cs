/*
 * Loads story selection rows into pools keyed by the first column, and gives every row a fresh
 * GUID as its own id. GetStorySelections returns either all unlocked entries of one pool or a
 * random draw of distinct entries. CreateResource turns a chosen entry into a StorySelection by
 * reflection on its Script column. It sets the story and entry on the instance before initializing
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Godot;

public class StorySelectionRepository : CSVReader
{

    private readonly Dictionary<StringName, Pool<StorySelectionEntry>> _selections;

    public StorySelectionRepository()
    {
        _selections = new System.Collections.Generic.Dictionary<StringName, Pool<StorySelectionEntry>>();
    }

    public System.Collections.Generic.List<StorySelectionEntry> GetStorySelections(StringName itemId, int randomizedCount)
    {
        // An unknown item id throws rather than returning an empty list.
        if (!_selections.TryGetValue(itemId, out var pool))
        {
            throw new Exception($"Failed to find: '{itemId}'");
        }

        // A positive count means a random draw; zero or a negative count returns every unlocked
        // entry.
        if (randomizedCount > 0)
        {
            var alreadyGiven = new System.Collections.Generic.HashSet<string>();
            var toReturn = new System.Collections.Generic.List<StorySelectionEntry>();

            for (var i = 0; i < randomizedCount; i++)
            {
                // Passes the GUIDs drawn so far with each request. Only successful draws are
                // added, so the result can hold fewer than randomizedCount entries.
                if (_selections[itemId].TryGetRandom(null, alreadyGiven.ToArray(), out var entry))
                {
                    alreadyGiven.Add(entry.TempGuid);
                    toReturn.Add(entry);
                }
            }

            return toReturn;
        }

        return pool.GetUnlocked().ToList();
    }

    protected override void ReadLine(string[] line)
    {
        // Rows with fewer than ten fields are logged under the ItemsRepository name and skipped.
        if (line.Length < 10)
        {
            GD.Print("ItemsRepository: invalid line '" + string.Join(",", line) + "'");
            return;
        }

        var id = line[0];
        // A new GUID per row keeps entries that share the same first-column id apart inside one
        // pool. GUIDs change on every load, so they are not stable across sessions.
        var tempGuid = Guid.NewGuid().ToString();
        var entry = new StorySelectionEntry
        {
            TempGuid = tempGuid,
            Id = tempGuid,
            Weight = 1,
            UnlockRequirements = line[1].Split(";").Where(e => !string.IsNullOrEmpty(e)).ToArray(),
            AnyOneOfUnlockRequirements = line[2].Split(";").Where(e => !string.IsNullOrEmpty(e)).ToArray(),
            Script = line[3],
            DescriptionLocalizationKey = line[4],
            SubDescriptionLocalizationKey = line[5],
            ImageLocalizationKey = line[6],
            ImagePath = line[7],
            DialogueEvent = line[8],
            DialogueOutcome1 = line[9],
            DialogueOutcome2 = line[10],
            Parameters = line[11..]
        };

        // The first row for an id creates its pool, and later rows with that id join it.
        if (!_selections.ContainsKey(id))
        {
            _selections.Add(id, new Pool<StorySelectionEntry>(id));
        }

        _selections[id].AddEntry(entry);
    }

    public StorySelection CreateResource(StorySelectionEntry entry, Story story)
    {
        var assembly = Assembly.GetAssembly(GetType());
        if (assembly == null)
        {
            throw new Exception("Failed to get assembly");
        }
        
        var scriptType = entry.Script;
        // The Script column must hold the full type name as it appears in this assembly, including
        // any namespace.
        var type = assembly.GetType(scriptType) ?? throw new Exception($"Failed to find type: '{scriptType}'");

        // Needs a public parameterless constructor and a type derived from StorySelection, or the
        // cast throws InvalidCastException.
        var instance = (StorySelection)Activator.CreateInstance(type);
        if (instance == null)
        {
            throw new Exception($"Failed to create instance of '{type}'");
        }

        // Story and Entry are set before Initialize so that Initialize can read them.
        instance.Story = story;
        instance.Entry = entry;
        instance.Initialize();
        
        return instance;
    }

    protected override void Initialize()
    {
        _selections.Clear();
    }
    
    public class StorySelectionEntry : IWeight, IUnlock, IId
    {
        public string Id { get; set; }
        public string TempGuid { get; set; }
        public int Weight { get; set; }
        public string[] UnlockRequirements { get; set; }
        public string[] AnyOneOfUnlockRequirements { get; set; }
        public string Script { get; set; }
        public string DescriptionLocalizationKey { get; set; }
        public string SubDescriptionLocalizationKey { get; set; }
        public string ImageLocalizationKey { get; set; }
        public string ImagePath { get; set; }
        public string DialogueEvent { get; set; }
        public string DialogueOutcome1 { get; set; }
        public string DialogueOutcome2 { get; set; }
        public string[] Parameters { get; set; }
    }
}
