using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>
/// Engine-free rules of the content repositories, reached through their protected SplitLine and
/// ReadLine as CSVReader calls them.
/// </summary>
public class RepositoryTests
{
    /// <summary>
    /// Reaches the protected members by name, as CSVReader would call them.
    /// </summary>
    static string[] Split(CSVReader repository, string line) =>
        (string[])ContentTablesTests.Call("SplitLine", repository, line);

    static void ReadLine(CSVReader repository, params string[] line) =>
        ContentTablesTests.Call("ReadLine", repository, line);

    [Fact]
    public void TutorialCheckpointRepository_SplitLine_KeepsQuotedCommasInTenSlots()
    {
        var repository = new TutorialCheckpointRepository();

        // Commas inside quotes stay in the field and every quote is removed; the result always
        // has ten slots.
        var full = Split(repository, "Id,\"Hello, \"\"you\"\"\",,,Tex,Vid,Name,Icon,Checkpoint_Shop,A;B");
        // A doubled quote inside a quoted field yields no quote character at all.
        Assert.Equal(new[] { "Id", "Hello, you", "", "", "Tex", "Vid", "Name", "Icon", "Checkpoint_Shop", "A;B" }, full);

        // Fewer fields leave the remaining slots null.
        var shortLine = Split(repository, "Id,\"a,b\"");
        Assert.Equal(10, shortLine.Length);
        Assert.Equal(new[] { "Id", "a,b" }, shortLine[..2]);
        Assert.All(shortLine[2..], slot => Assert.Null(slot));

        // An eleventh field has no slot.
        Assert.Throws<IndexOutOfRangeException>(() => Split(repository, "0,1,2,3,4,5,6,7,8,9,10"));
    }

    [Fact]
    public void CoreLoopRepository_DaysMakeWeeksOfSevenAndSectionsAreBounded()
    {
        var repository = new CoreLoopRepository();
        // Columns are event id, chance and day. Week is day / 7 + 1: days 0 and 6 are week 1, 13
        // is week 2, 14 is week 3.
        foreach (var day in new[] { 0, 6, 7, 13, 14 })
            ReadLine(repository, "Event" + day, "50", day.ToString());

        Assert.Equal(new[] { 1, 1, 2, 2, 3 }, repository.GetCoreLoop().Select(s => s.Week));
        // Total weeks is the highest week read, here 3.
        Assert.Equal(3, repository.GetTotalWeeks());

        // Sections are indexed from 0 in read order; 4 is the fifth and last.
        var section = repository.GetCoreLoopSection(4);
        Assert.Equal(("Event14", 50, 14), (section.EventId, section.Chance0100, section.Day));
        // Assert.Throws needs the exact type, so out-of-range indices throw plain Exception.
        Assert.Throws<Exception>(() => repository.GetCoreLoopSection(5));
        Assert.Throws<Exception>(() => repository.GetCoreLoopSection(-1));
    }

    [Fact]
    public void GeneralRulesRepository_InitValuesTakesEachRuleFromItsKey()
    {
        var repository = new GeneralRulesRepository();
        var rows = new Dictionary<string, string>
        {
            ["StartCandy"] = "11", ["GainCandyEachTurn"] = "12", ["StartHandSize"] = "13",
            ["FeverRequirementForMultiplierIncrease"] = "14", ["MaxFever"] = "15",
            ["StealTriggersOnDraw"] = "true", ["HoloUnlockPhase"] = "16",
            ["SuddenShowdownStartRound"] = "17", ["SuddenShowdownWarningRounds"] = "18", ["MaxHandSize"] = "19",
        };
        foreach (var (key, value) in rows)
            ReadLine(repository, key, value);

        repository.InitValues();
        // Every value is distinct, so two swapped keys would fail here.
        Assert.Equal(new[] { 11, 12, 13, 14, 15, 16, 17, 18, 19 }, new[]
        {
            repository.StartCandy, repository.GainCandyEachTurn, repository.StartHandSize,
            repository.FeverRequirementForMultiplierIncrease, repository.MaxFever,
            repository.HoloUnlockPhase, repository.SuddenShowdownStartRound,
            repository.SuddenShowdownWarningRounds, repository.MaxHandSize,
        });
        Assert.True(repository.StealTriggersOnDraw);

        // A rule missing from the table stops InitValues (and so GameDb.Initialize).
        var missing = new GeneralRulesRepository();
        // Every rule but MaxFever is read.
        foreach (var (key, value) in rows.Where(r => r.Key != "MaxFever"))
            ReadLine(missing, key, value);
        Assert.Throws<KeyNotFoundException>(() => missing.InitValues());
    }
}
