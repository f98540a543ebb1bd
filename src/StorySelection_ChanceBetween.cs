using Godot;
using System.Collections;
using System.Collections.Generic;

public partial class StorySelection_ChanceBetween : StorySelection
{
    string Event1Name => Entry.Parameters[0];
    string Event2Name => Entry.Parameters[1];

    /// <summary>
    /// Parsed again on every read, so a non-numeric parameter throws wherever it is used.
    /// </summary>
    int PercentageChance0100 => int.Parse(Entry.Parameters[2]);
    
    StorySelection Event1;
    StorySelection Event2;

    /// <summary>
    /// Rolls 1 to 100 inclusive. With a chance of 30, rolls 1 to 30 give outcome 1 (30%) and rolls
    /// 31 to 100 give outcome 2 (70%).
    /// </summary>
    protected override int EvaluateOutcome
    {
        get
        {
            if (RunInfo.RNG.RandiRange(1, 100) > PercentageChance0100)
            {
                return 2;
            }
            else
            {
                return 1;
            }
        }
    }

    public override object[] SubTextLocalizationParams
    {
        get
        {
            // Gives the two percentages shown in the text, for example 30 and 70.
            return new object[] { PercentageChance0100, 100 - PercentageChance0100 };
        }
    }
    /// <summary>
    /// Builds each branch from the first selection returned for its name, so both branches exist
    /// before either is run or asked for a card.
    /// </summary>
    public override void Initialize()
    {
        var e1 = GameDb.StorySelectionRepository.GetStorySelections(Event1Name, 1);
        Event1 = GameDb.StorySelectionRepository.CreateResource(e1[0], Story);
        Event1.Initialize();

        var e2 = GameDb.StorySelectionRepository.GetStorySelections(Event2Name, 1);
        Event2 = GameDb.StorySelectionRepository.CreateResource(e2[0], Story);
        Event2.Initialize();
    }
    public override bool HasCardToShow(out Card card)
    {
        // The second check runs only when the first branch has no card, so the card from Event1
        // wins.
        return Event1.HasCardToShow(out card) || Event2.HasCardToShow(out card);
    }
    public override IEnumerator Run()
    {
        // An outcome of 1 runs Event1, and any other value runs Event2.
        var selection = Outcome == 1
            ? Event1 
            : Event2;

        yield return selection.Run();
    }
}
