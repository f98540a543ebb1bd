using Godot;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// When played, checks the owner's quest counters. If there are at least the first data parameter's
/// worth, the owner gains candy and more quest counters.
/// </summary>
public class StickerEffect_Tower : StickerEffectResource, IResolvable
{
    public int RequiredCount => int.Parse(Data.Parameters[0]);
    protected int GainHowManyCandy => int.Parse(Data.Parameters[1]);
    protected int GainHowQuestTokens => int.Parse(Data.Parameters[2]);

    public override string GetDescription(int quantity)
    {
        // The candy scales with quantity, but the token count shown does not.
        return Utu.Tr("STICKER_TOWER", RequiredCount, GainHowManyCandy * quantity, GainHowQuestTokens);
    }

	public override string GetCardSubDescription(int quantity)
	{
		QuestCounter counter = new QuestCounter(Counter.Area.Global);
		return counter.GetDescription(1);
    }

	public override string[] GetKeywords(int quantity)
    {
        return new string[] { "quest" };
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        var areaFlags = isPlayer ? Counter.AreaFlags.Player : Counter.AreaFlags.Opponent;
        // Below the threshold, nothing happens. Meeting it does not use up any quest counters.
        if (game.GetCounterCountOfType<QuestCounter>(areaFlags) < RequiredCount)
        {
            yield break;
        }
        yield return game.AddCandy(GainHowManyCandy * quantity, isPlayer, true);
        var source = GetSource(isPlayer);
        // A fixed number of tokens is added to the owner's area, regardless of quantity.
        yield return game.AddCounters(new QuestCounter(area), GainHowQuestTokens, source, true);
    }
}
