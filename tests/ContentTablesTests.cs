using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

/// <summary>
/// The content tables as GameDb.Initialize reads them. CSVReader.ReadFile reads through Godot's
/// FileAccess, so the lines are read here with System.IO (FileAccess.GetLine splits on '\n' and
/// drops '\r') and fed to the repository the way ReadFile does: every line through the
/// repository's SplitLine, the header skipped, then the validity check and ReadLine.
/// Only CoreLoop and GeneralRules run through ReadLine without the engine; the other repositories
/// key their rows by StringName (a native call).
/// </summary>
public class ContentTablesTests
{
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic;

    static readonly string ContentDirectory = FindContentDirectory();

    static string FindContentDirectory()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            var content = Path.Combine(dir.FullName, "Content");
            if (File.Exists(Path.Combine(content, "Stickers.dat")))
                return content;
        }

        throw new DirectoryNotFoundException("Content/ not found above " + AppContext.BaseDirectory);
    }

    internal static object Call(string method, CSVReader repository, object argument) =>
        typeof(CSVReader).GetMethod(method, Members)!
            .Invoke(repository, BindingFlags.DoNotWrapExceptions, null, new[] { argument }, null);

    /// <summary>
    /// The split data rows of a table, as ReadFile hands them to ReadLine.
    /// </summary>
    internal static List<string[]> Rows(CSVReader repository, string table)
    {
        var text = File.ReadAllText(Path.Combine(ContentDirectory, table + ".dat"));
        var rows = new List<string[]>();
        var isFirstLine = true;
        foreach (var line in text.Split('\n'))
        {
            var splitLine = (string[])Call("SplitLine", repository, line.Replace("\r", ""));
            if (isFirstLine)
            {
                isFirstLine = false;
                continue;
            }

            if ((bool)Call("IsValidLine", repository, splitLine))
                rows.Add(splitLine);
        }

        return rows;
    }

    /// <summary>
    /// Reads a table into the repository and returns its data row count. A row shorter than the
    /// repository's own guard would reach its GD.Print (engine), so it fails here first.
    /// </summary>
    internal static int Read(CSVReader repository, string table, int guardColumns)
    {
        var rows = Rows(repository, table);
        foreach (var row in rows)
        {
            Assert.True(row.Length >= guardColumns, $"{table}: short row '{string.Join(",", row)}'");
            Call("ReadLine", repository, row);
        }

        return rows.Count;
    }

    static IEnumerable<string> Column(CSVReader repository, string table, int index) =>
        Rows(repository, table).Select(row => row[index]);

    [Fact]
    public void EngineFreeTables_ParseWithTheirRepositories()
    {
        // CoreLoop: one section per row; GetCoreLoopLength counts the unlocked weeks' sections
        // from the start, so the rows must be ordered by day.
        var coreLoop = new CoreLoopRepository();
        var coreLoopRows = Read(coreLoop, "CoreLoop", 3);
        Assert.True(coreLoopRows > 0);
        Assert.Equal(coreLoopRows, coreLoop.GetCoreLoop().Count());
        var days = coreLoop.GetCoreLoop().Select(s => s.Day).ToList();
        Assert.Equal(days.OrderBy(d => d), days);

        // GeneralRules: GameDb.Initialize calls InitValues after the read; a missing key or an
        // unparsable value throws there.
        var rules = new GeneralRulesRepository();
        Assert.True(Read(rules, "GeneralRules", 2) > 0);
        rules.InitValues();

        // TutorialCheckpoints: ReadLine needs the engine, but its own quote-aware split runs on
        // every line (the header too) and throws on a line with more than ten fields.
        var checkpoints = Rows(new TutorialCheckpointRepository(), "TutorialCheckpoints");
        Assert.NotEmpty(checkpoints);
    }

    [Fact]
    public void ContentTables_ReferencesResolve()
    {
        // Script columns name the class the program creates by reflection (Assembly.GetType or,
        // for TutorialRunner, Type.GetType from the game assembly, then Activator.CreateInstance
        // and a cast to the base). An empty AIAgent or CheckpointType is handled by the caller.
        var game = typeof(CSVReader).Assembly;
        void AssertTypes<TBase>(IEnumerable<string> names, string table)
        {
            foreach (var name in names.Distinct())
            {
                var type = game.GetType(name);
                Assert.True(type != null, $"{table}: no type '{name}'");
                Assert.True(typeof(TBase).IsAssignableFrom(type) && !type.IsAbstract
                            && type.GetConstructor(Type.EmptyTypes) != null,
                    $"{table}: '{name}' can't be created as {typeof(TBase).Name}");
            }
        }

        AssertTypes<StickerEffectResource>(Column(new StickerRepository(), "Stickers", 8), "Stickers");
        AssertTypes<ItemResource>(Column(new ItemsRepository(), "Items", 5), "Items");
        AssertTypes<AIAgent>(Column(new OpponentRepository(), "Opponents", 6).Where(n => !string.IsNullOrEmpty(n)), "Opponents");
        AssertTypes<TutorialCheckpoint>(Column(new TutorialCheckpointRepository(), "TutorialCheckpoints", 8)
            .Where(n => !string.IsNullOrEmpty(n)), "TutorialCheckpoints");
        AssertTypes<StorySelection>(Column(new StorySelectionRepository(), "StorySelections", 3), "StorySelections");

        // Ids looked up in another table while loading or running (GetEventData, GetSticker,
        // GetItem, GetBoosterPack, GetEventType throw on an unknown id; during GameDb.Initialize
        // that drops the rest of the table being read).
        void AssertIds(IEnumerable<string> ids, CSVReader target, string targetTable, string table)
        {
            var known = Column(target, targetTable, 0).ToHashSet();
            foreach (var id in ids.Distinct())
                Assert.True(known.Contains(id), $"{table}: '{id}' is not in {targetTable}");
        }

        var coreLoop = new CoreLoopRepository();
        Read(coreLoop, "CoreLoop", 3);
        AssertIds(coreLoop.GetCoreLoop().Select(s => s.EventId), new EventsRepository(), "Events", "CoreLoop");
        AssertIds(Column(new ScheduleSelectionPoolRepository(), "ScheduleSelectionPools", 1),
            new EventsRepository(), "Events", "ScheduleSelectionPools");
        AssertIds(Column(new EventsRepository(), "Events", 4), new EventTypeRepository(), "EventTypes", "Events");

        var rewards = Rows(new RewardPoolRepository(), "RewardPools");
        IEnumerable<string> Rewards(string type) => rewards.Where(r => r[2] == type).Select(r => r[1]);
        AssertIds(Rewards(RewardTypes.Sticker), new StickerRepository(), "Stickers", "RewardPools");
        AssertIds(Rewards(RewardTypes.Item), new ItemsRepository(), "Items", "RewardPools");
        AssertIds(Rewards(RewardTypes.BoosterPack), new BoosterPackRepository(), "BoosterPacks", "RewardPools");
    }
}
