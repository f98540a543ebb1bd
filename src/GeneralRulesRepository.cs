/*
 * Stores the general rules file as raw key/value text, one pair per row. InitValues then parses
 * selected keys into typed properties. Until InitValues runs, those properties hold their declared
 * defaults. After it runs, each listed key must exist and parse, or it throws.
 */
using System.Collections.Generic;
using Steamworks;
using Godot;

public class GeneralRulesRepository : CSVReader
{
    /// <summary>
    /// Raw rule values by key, filled row by row and read only by InitValues.
    /// </summary>
    readonly Dictionary<string, string> _rules;
    public int StartCandy { get; set; } = 1;
    public int GainCandyEachTurn { get; set; } = 1;
    public int StartHandSize { get; set; } = 3;
    public int FeverRequirementForMultiplierIncrease { get; set; } = 15;
    public int MaxFever { get; set; } = 45;
    public int MaxHandSize { get; set; } = 5;
    public bool StealTriggersOnDraw = false;
    public int HoloUnlockPhase { get; set; }
    public int WornUnlockPhase { get; set; }
    public int GoldUnlockPhase { get; set; }
    public int DisposableUnlockPhase { get; set; }
    
    public int SuddenShowdownStartRound { get; set; }
    public int SuddenShowdownWarningRounds { get; set; }

    public GeneralRulesRepository()
    {
        _rules = new Dictionary<string, string>();
    }

    /// <summary>
    /// A missing key throws KeyNotFoundException, and a value that is not a number (or not
    /// true/false for StealTriggersOnDraw) throws FormatException.
    /// </summary>
    public void InitValues()
    {
        StartCandy = int.Parse(_rules["StartCandy"]);
        GainCandyEachTurn = int.Parse(_rules["GainCandyEachTurn"]);
        StartHandSize = int.Parse(_rules["StartHandSize"]);
        FeverRequirementForMultiplierIncrease = int.Parse(_rules["FeverRequirementForMultiplierIncrease"]);
        MaxFever = int.Parse(_rules["MaxFever"]);
        StealTriggersOnDraw = bool.Parse(_rules["StealTriggersOnDraw"]);
        MaxHandSize = int.Parse(_rules["MaxHandSize"]);
        // The other unlock phases keep their defaults.
        HoloUnlockPhase = int.Parse(_rules["HoloUnlockPhase"]);
        SuddenShowdownStartRound = int.Parse(_rules["SuddenShowdownStartRound"]);
        SuddenShowdownWarningRounds = int.Parse(_rules["SuddenShowdownWarningRounds"]);
    }
    
    protected override void ReadLine(string[] line)
    {
        // Rows need a key and a value. Extra columns are ignored, and a repeated key makes Add
        // throw.
        if (line.Length < 2)
        {
            GD.Print("OpponentRepository: invalid line " + "'" + string.Join(",",line) + "'");
            return;
        }

        var id = line[0];
        var value = line[1];
        _rules.Add(id, value);
    }

    protected override void Initialize()
    {
        _rules.Clear();
    }
}
