/*
 * Groups dialogue event rows into random pools keyed by event type and context. A caller that asks
 * for a type and context gets one entry drawn from the matching pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;

public class DialogueEventsRepository:CSVReader
{
    public class DialogueEventsRepositoryEntry : IWeight, IUnlock, IId
    {
        public string Id { get; set; }
        public string DialogueId;
        public string EventType;
        public string Context;
        public int Weight { get; set; }
        public string[] UnlockRequirements { get; set; }
        public string[] AnyOneOfUnlockRequirements { get; set; }
        
        public int PercentageChance;
        public string RequirementMethod;
    }

    private readonly Dictionary<(StringName, StringName), Pool<DialogueEventsRepositoryEntry>> _dialogueEvents;

    public DialogueEventsRepository()
    {
        _dialogueEvents = new Dictionary<(StringName, StringName), Pool<DialogueEventsRepositoryEntry>>();
    }

    /// <summary>
    /// An unknown pair of type and context returns false with a null entry; otherwise the result
    /// comes from the pool's draw.
    /// </summary>
    public bool TryGetEntry(StringName eventType, StringName context, out DialogueEventsRepositoryEntry entry)
    {
        if (_dialogueEvents.TryGetValue((eventType, context), out var pool))
            return pool.TryGetRandom(null, null, out entry);
        
        entry = null;
        return false;
    }
    
    protected override void ReadLine(string[] line)
    {
        if (line.Length < 9)
        {
            GD.Print("DialogueEventsRepository: invalid line '" + String.Join(",", line) + "'");
            return;
        }

        var cardData = new DialogueEventsRepositoryEntry()
        {
            Id = line[0],
            DialogueId = line[1],
            EventType = line[2],
            Context = line[3],
            UnlockRequirements = line[4].Split(";").Where(e => !string.IsNullOrEmpty(e)).ToArray(),
            AnyOneOfUnlockRequirements = line[5].Split(";").Where(e => !string.IsNullOrEmpty(e)).ToArray(),
            PercentageChance = int.Parse(line[6]),
            RequirementMethod = line[7],
            Weight = int.Parse(line[8])
        };

        // The pool is created on the first row for a key and named "type-context", and later rows
        // with that key are added to it.
        var key = (cardData.EventType, cardData.Context);
        if (!_dialogueEvents.ContainsKey(key))
            _dialogueEvents.Add(key, new Pool<DialogueEventsRepositoryEntry>($"{cardData.EventType}-{cardData.Context}"));
        
        _dialogueEvents[key].AddEntry(cardData);
    }

    protected override void Initialize()
    {
        _dialogueEvents.Clear();
    }
}
