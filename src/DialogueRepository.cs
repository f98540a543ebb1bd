/*
 * Stores dialogue lines read from CSV, grouped by dialogue id and event phase in file order. Each
 * line carries display data plus optional start and end animations.
 */
using System;
using System.Collections.Generic;
using Godot;

public class DialogueRepository : CSVReader
{
    public class DialogueRepositoryEntry
    {
        public string Id;
        public string EventPhase;
        public string Dialogue;
        public string Name;
        public string NameIcon;
        public string ImagePath;
        public bool ShowNextButton;
        public string BGScenePath;
        public string Character;
        public List<(string, string)> StartAnimations;
        public List<(string, string)> EndAnimations;
    }
    
    
    private readonly Dictionary<(StringName, StringName), List<DialogueRepositoryEntry>> _dialogues;
    public DialogueRepository()
    {
        _dialogues = new Dictionary<(StringName, StringName), List<DialogueRepositoryEntry>>();
    }

    /// <summary>
    /// A missing pair of id and phase returns a new empty list rather than null, so callers can
    /// iterate the result directly.
    /// </summary>
    public List<DialogueRepositoryEntry> GetEntries(StringName id, StringName eventPhase)
    {
        if (_dialogues.TryGetValue((id, eventPhase), out var entries))
            return entries;
        
        return new List<DialogueRepositoryEntry>();
    }
    
    protected override void ReadLine(string[] line)
    {
        if (line.Length < 9)
        {
            GD.Print("DialogueRepository: invalid line '" + String.Join(",", line) + "'");
            return;
        }

        var entry = new DialogueRepositoryEntry
        {
            Id = line[0],
            EventPhase = line[1],
            Dialogue = line[2],
            Name =  line[3],
            NameIcon = line[4],
            ImagePath = line[5],
            ShowNextButton = bool.Parse(line[6]),
            BGScenePath = line[7],
            Character = line[8],
            StartAnimations = new(),
            EndAnimations = new()
        };

        // Columns after the ninth come in start/end pairs. The loop bound leaves an unpaired last
        // column unread: with 12 columns the pair at 9 and 10 is read and column 11 is ignored.
        for (var i = 9; i < line.Length - 1; i+= 2)
        {
            //Start animations
            if (!string.IsNullOrEmpty(line[i]))
            {
                // The first two '='-separated parts form the pair, so "Idle=Fade" gives ("Idle",
                // "Fade").
                var strings = line[i].Split('=');
                entry.StartAnimations.Add((strings[0], strings[1]));
            }
            
            //End animations
            if (!string.IsNullOrEmpty(line[i+1]))
            {
                var strings = line[i+1].Split('=');
                entry.EndAnimations.Add((strings[0], strings[1]));
            }
        }
        
        var key = (entry.Id, entry.EventPhase);
        if (!_dialogues.ContainsKey(key))
            _dialogues.Add(key, new List<DialogueRepositoryEntry>());
        
        _dialogues[key].Add(entry);
    }

    protected override void Initialize()
    {
        _dialogues.Clear();
    }
}
