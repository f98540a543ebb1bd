using Godot;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// When played, turns Global fish counters into candy for the owner. It converts at most
/// GetHowManyTimes(quantity) fish, and each fish gives the second data parameter in candy.
/// </summary>
public class StickerEffect_Sushi : StickerEffectResource, IResolvable
{
    public int HowManyTimes => int.Parse(Data.Parameters[0]);
    public int GainHowMuchCandyPerFish => int.Parse(Data.Parameters[1]);
    public override int CandyCost { get { return 0; } }
    public override string GetDescription(int quantity)
    {
        var times = GetHowManyTimes(quantity);

        // A cap of one uses the single-conversion string, and larger caps use the "each, up to"
        // string.
        if (times > 1)
        {
			return Utu.Tr("STICKER_GENERIC_CONVERT_EACH_UP_TO", "[icon=fish]", GainHowMuchCandyPerFish, "[icon=candy]", times);
        }
        else
        {
            return Utu.Tr("STICKER_GENERIC_CONVERT", 1, "[icon=fish]", GainHowMuchCandyPerFish, "[icon=candy]");
        }
    }

    /// <summary>
    /// Each copy beyond the first adds half the base, rounded down. Base 4 with quantity 2 gives 6,
    /// but a base of 1 never grows because 1 / 2 is 0.
    /// </summary>
    private int GetHowManyTimes(int quantity)
    {
        return HowManyTimes + ((HowManyTimes / 2) * (quantity - 1));
    }

    public override string[] GetKeywords(int quantity)
	{
		return new string[] { "convert" };
	}

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // Fish are counted in the Global area flags, not per side.
        var fishCount = game.GetCounterCountOfType<FishCounter>(Counter.AreaFlags.Global);
        var times = GetHowManyTimes(quantity);
        int fishToConvert = Mathf.Min(fishCount, times);

        // With no fish, nothing is removed and no candy is gained.
        if (fishToConvert <= 0)
        {
            yield break;
        }

        var source = GetSource(isPlayer);

        // Fish are removed before candy is added. With 3 fish, a cap of 6 and 2 candy each, this
        // removes 3 fish and gains 6 candy.
        yield return game.AddCounters(new FishCounter(Counter.Area.Global), -fishToConvert, source, true);
        yield return game.AddCandy(GainHowMuchCandyPerFish * fishToConvert, isPlayer, true);
    }
}
