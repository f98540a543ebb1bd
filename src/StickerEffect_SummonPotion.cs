using Godot;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// When played, adds BoostPercentage × quantity percent of the card's fish gain as Global fish
/// counters. It does the same for the card's bug gain with Global bug counters. Each part runs only
/// when that gain is positive.
/// </summary>
public class StickerEffect_SummonPotion : StickerEffectResource, IResolvable
{
    protected int BoostPercentage => int.Parse(Data.Parameters[0]);
    public override int CandyCost { get { return 0; } }
    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_GENERIC_BOOST_TWO", BoostPercentage * quantity, TextIcon.Fish(30), TextIcon.Bug(30));
    }

    public override string[] GetKeywords(int quantity)
	{
		return new string[] { "boost" };
	}

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // The same source is used for both counter additions.
        var source = GetSource(isPlayer);

        if(card.GetCardResults(game, isPlayer).FishGained > 0)
        {
            // Card results are fetched again for each read. At 50% with one copy and 5 fish, 2.5
            // is truncated to 2 counters.
            int extraFishGain = (int)((BoostPercentage * quantity / 100f) * card.GetCardResults(game, isPlayer).FishGained);
            yield return game.AddCounters(new FishCounter(Counter.Area.Global), extraFishGain, source, true);
        }

        if (card.GetCardResults(game, isPlayer).BugsGained > 0)
        {
            // Same rounding as for fish. A boost that rounds to 0 still calls AddCounters with 0.
            int extraBugGain = (int)((BoostPercentage * quantity / 100f) * card.GetCardResults(game, isPlayer).BugsGained);
        yield return game.AddCounters(new BugCounter(Counter.Area.Global), extraBugGain, source, true);
        }
    }
}
