/*
 * Charges a coin price and then runs one of two nested selections, picked by a percentage roll.
 * Initialize builds and initializes both nested selections from the first entries named by
 * parameters 0 and 1, and both share this story. The selection is unavailable while coins are
 * below the price, and the subtext shows the chance alongside its complement.
 */
using System.Collections;
using System.Collections.Generic;
using Godot;

public class StorySelection_SpendWithChance : StorySelection
{
    StorySelection Event1;
    string Event1Name => Entry.Parameters[0];
    StorySelection Event2;
    string Event2Name => Entry.Parameters[1];

    int PercentageChance0100 => int.Parse(Entry.Parameters[2]);

    protected override int EvaluateOutcome
    {
        get
        {
            // RandiRange includes both ends. With 30, the rolls 1 to 30 give outcome 1, so 0 never
            // picks it and 100 always does.
            if (RunInfo.RNG.RandiRange(1, 100) <= PercentageChance0100)
                return 1;
            return 2;
        }
    }

    int Price => int.Parse(Entry.Parameters[3]);
    public override object[] SubTextLocalizationParams => new object[]
    {
        PercentageChance0100,
        100 - PercentageChance0100,
    };

    public override void Initialize()
    {
        var event1Entries = GameDb.StorySelectionRepository.GetStorySelections(Event1Name, 1);
        Event1 = GameDb.StorySelectionRepository.CreateResource(event1Entries[0], Story);
        Event1.Initialize();
        var event2Entries = GameDb.StorySelectionRepository.GetStorySelections(Event2Name, 1);
        Event2 = GameDb.StorySelectionRepository.CreateResource(event2Entries[0], Story);
        Event2.Initialize();
    }

    public override bool HasCardToShow(out Card card)
    {
        // The second selection's card is asked for only when the first has none to show.
        return Event1.HasCardToShow(out card) || Event2.HasCardToShow(out card);
    }

    public override bool IsAvailable(out string message)
    {
        var couldUse = RunInfo.Coins >= Price;
        message = couldUse ? null : "MESSAGECARD_NOTENOUGHCOIN";
        return couldUse;
    }

    public override IEnumerator Run()
    {
        // The price is paid before the outcome's selection runs, whichever branch is taken.
        RunInfo.Coins -= Price;
        
        var taskStory = Outcome == 1 ? Event1 : Event2;
        yield return taskStory.Run();
    }
}
