/*
 * Parses tutorial checkpoint rows with its own quote-aware splitter and stores one entry per Id.
 * Dialogue text has its star icon placeholder expanded at load time. Each entry works out a
 * locale-specific video path on request and falls back to the plain path when no such resource
 * exists.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;

public class TutorialCheckpointRepository : CSVReader
{
    public class TutorialCheckpointRepositoryEntry
    {
        public string Id;
        public string Dialogue1;
        public string Dialogue2;
        public string Dialogue3;
        public string TexturePath;
        public string VideoPath;
        public string NameText;
        public string NameIcon;
        public string CheckpointType;
        /// <summary>
        /// Empty when the tenth column is blank or absent, otherwise the semicolon-separated
        /// pieces.
        /// </summary>
        public System.Collections.Generic.List<string> CheckpointRequirements;

        public string GetVideoPath()
        {
            if (string.IsNullOrEmpty(VideoPath))
            {
                return null;
            }
            
            var index = VideoPath.IndexOf('.');
            var localizedSplice = VideoPath.Insert(index, "_" + TranslationServer.GetLocale().ToUpper());

            if (ResourceLoader.Exists(localizedSplice))
            {
                return localizedSplice;
            }

            return VideoPath;
        }
    }

    private readonly Dictionary<StringName, TutorialCheckpointRepositoryEntry> _tutorialCheckpoints;

    public TutorialCheckpointRepository()
    {
        _tutorialCheckpoints = new Dictionary<StringName, TutorialCheckpointRepositoryEntry>();
    }

    public List<TutorialCheckpointRepositoryEntry> AllCheckpoints()
    {
        return _tutorialCheckpoints.Values.ToList();
    }

    public TutorialCheckpointRepositoryEntry GetEntry(StringName id)
    {
        // An unknown id throws KeyNotFoundException from the indexer.
        return _tutorialCheckpoints[id];
    }
    
    protected override string[] SplitLine(string line)
    {
        var quoteHasStarted = false;
        // Always returns exactly ten slots; fields not present stay null, and an eleventh field
        // throws IndexOutOfRangeException.
        var splitUp = new string[10];
        var currentCount = 0;
        var substringStart = 0;
        
        for (var index = 0; index < line.Length; index++)
        {
            char c = line[index];
            if (c == '\"')
            {
                // Each quote toggles the state, so commas between quotes do not split the field.
                quoteHasStarted = !quoteHasStarted;
            }

            if (quoteHasStarted || c != ',')
            {
                continue;
            }
            
            // Every quote character is removed. substringStart points at the previous comma, so
            // each field after the first starts with that comma.
            splitUp[currentCount] = line.Substring(substringStart, index - substringStart).Replace("\"", "");

            if (currentCount > 0)
            {
                // Strips that leading comma. For a,"b,c",d the second raw slice is ,"b,c", which
                // becomes "b,c" after the quotes and comma are removed.
                splitUp[currentCount] = splitUp[currentCount][1..];
            }
            
            currentCount++;
            substringStart = index;
        }

        // The text after the last unquoted comma becomes the final field, trimmed the same way.
        splitUp[currentCount] = line.Substring(substringStart, line.Length - substringStart).Replace("\"", "");
        
        if (currentCount > 0)
        {
            splitUp[currentCount] = splitUp[currentCount][1..];
        }
        return splitUp;
    }

    protected override void ReadLine(string[] line)
    {
        if (line.Length < 8)
        {
            GD.Print("TutorialCheckpointRepository: invalid line '" + string.Join(",", line) + "'");
            return;
        }

        // Reads line[9] even when it is null, because SplitLine always returns ten slots;
        // IsNullOrEmpty then yields an empty requirement list.
        var entry = new TutorialCheckpointRepositoryEntry
        {
            Id = line[0],
            Dialogue1 = line[1].Replace("{TextIcon.StarDark()}", TextIcon.StarDark(30)),
            Dialogue2 = line[2].Replace("{TextIcon.StarDark()}", TextIcon.StarDark(30)),
            Dialogue3 = line[3].Replace("{TextIcon.StarDark()}", TextIcon.StarDark(30)),
            TexturePath = line[4],
            VideoPath = line[5],
            NameText = line[6],
            NameIcon = line[7],
            CheckpointType = line[8],
            CheckpointRequirements = string.IsNullOrEmpty(line[9]) ? new List<string>() : new List<string>(line[9].Split(';')),
        };
        
        // Add throws ArgumentException on a repeated Id, so checkpoint ids must be unique.
        _tutorialCheckpoints.Add(entry.Id, entry);
    }

    protected override void Initialize()
    {
        _tutorialCheckpoints.Clear();
    }
}
