/*
 * Groups story event rows from CSV into pools keyed by each row's Id, keeping enabled rows only.
 * Several rows with the same Id share one pool. GetStoryEvent takes a pool's unlocked entries and
 * returns the first whose opponent conditions fit the given ones, treating an empty condition as a
 * wildcard. When nothing fits it logs an error and asks the pool for a random entry instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;

public class StoryEventPoolRepository : CSVReader
{

    private readonly Dictionary<StringName, Pool<StoryEventRepositoryEntry>> _storyEvents;
    
    /// <summary>
    /// Each row is one weighted, unlockable variant of a story event in its pool.
    /// </summary>
    public class StoryEventRepositoryEntry : IWeight, IUnlock, IId
    {
        public string Id { get; set; }
        public string StorySelectionId { get; set; }
        public bool Enabled { get; set; }
        public string Description { get; set; }
        public string DialogueEvent { get; set; }
        public string BackgroundScene { get; set; }
        public int Weight { get; set; }
        public string[] UnlockRequirements { get; set; }
        public string[] AnyOneOfUnlockRequirements { get; set; }
        public int RandomizedCount { get; set; }
        public bool HideTopBar { get; set; }
        public bool SkippableAfterFirstTime { get; set; }
        public string OpponentConditionBefore { get; set; }
        public string OpponentConditionAfter { get; set; }

        public string GetCheckpoint()
        {
            // Example: Id "Intro" with DialogueEvent "Meet" gives "Story_Intro_Meet".
            return $"Story_{Id}_{DialogueEvent}";
        }
    }

    public StoryEventPoolRepository()
    {
        _storyEvents = new System.Collections.Generic.Dictionary<StringName, Pool<StoryEventRepositoryEntry>>();
    }

    public StoryEventRepositoryEntry GetStoryEvent(StringName storyId, string opponentConditionBefore = null, string opponentConditionAfter = null)
    {
        if (!_storyEvents.TryGetValue(storyId, out var pool))
        {
            throw new Exception($"Failed to acquire {storyId}");
        }

        var unlockedEvents = pool.GetUnlocked();

        // An entry with blank conditions matches any request. One with OpponentConditionBefore
        // "Angry" matches only when that exact string is passed. The first match in pool order
        // wins, so row order in the file decides between candidates.
        var foundEvent = unlockedEvents.Where(s =>
            (string.IsNullOrEmpty(s.OpponentConditionBefore) || s.OpponentConditionBefore == opponentConditionBefore) 
            && (string.IsNullOrEmpty(s.OpponentConditionAfter) || s.OpponentConditionAfter == opponentConditionAfter)).FirstOrDefault();

        if (foundEvent == null)
        {
            GD.PrintErr($"No story event found with opponent condition {opponentConditionBefore} before or {opponentConditionAfter} after. Going to get any story event with {storyId} íd as fallback!");
            // Both filter arguments are null here. If this draw also fails, the method falls
            // through and returns null.
            if (pool.TryGetRandom(null, null, out var fallback))
            {
                return fallback;
            }
        }

        return foundEvent;

    }

    protected override void ReadLine(string[] line)
    {
        // Needs at least 14 columns; the indexes here throw IndexOutOfRangeException on a shorter
        // row.
        var entry = new StoryEventRepositoryEntry
        {
            Id = line[0],
            StorySelectionId = line[1],
            Enabled = bool.Parse(line[2]),
            UnlockRequirements = line[3].Split(";").Where(e => !string.IsNullOrEmpty(e)).ToArray(),
            AnyOneOfUnlockRequirements = line[4].Split(";").Where(e => !string.IsNullOrEmpty(e)).ToArray(),
            Weight = int.Parse(line[5]),
            Description = line[6],
            DialogueEvent = line[7],
            BackgroundScene = line[8],
            RandomizedCount = int.Parse(line[9]),
            HideTopBar = bool.Parse(line[10]),
            SkippableAfterFirstTime = bool.Parse(line[11]),
            OpponentConditionBefore = line[12],
            OpponentConditionAfter = line[13]
        };
        
        // Disabled rows are dropped at load time, so pools hold enabled entries only.
        if (!entry.Enabled)
        {
            return;
        }

        if (!_storyEvents.ContainsKey(entry.Id))
        {
            _storyEvents.Add(entry.Id, new Pool<StoryEventRepositoryEntry>(entry.Id));
        }

        _storyEvents[entry.Id].AddEntry(entry);
    }

    protected override void Initialize()
    {
        _storyEvents.Clear();
    }
}
