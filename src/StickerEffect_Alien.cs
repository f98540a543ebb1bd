using System.Collections;
using Godot;

/// <summary>
/// Alien: If there is any fever, get 1 candy. Get 1 quest token.
/// </summary>
public class StickerEffect_Alien : StickerEffectResource, IResolvable
{
    protected int RequiredCount => int.Parse(Data.Parameters[0]);
    protected int GainHowManyCandy => int.Parse(Data.Parameters[1]);
    protected int GainHowQuestTokens => int.Parse(Data.Parameters[2]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_ALIEN", RequiredCount, GainHowManyCandy * quantity, GainHowQuestTokens);
    }

    public override string GetCardSubDescription(int quantity)
    {
        return new QuestCounter(Counter.Area.Global).GetDescription();
    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] { "quest" };
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;

        // The check uses the fever multiplier, not raw fever. Below the required count, no candy is
        // granted, but the quest token still is.
        var source = GetSource(isPlayer);
        if (game.FeverBar.FeverMultiplier >= RequiredCount)
        {
            yield return game.AddCandy(quantity * GainHowManyCandy, isPlayer, true);
        }
        // The quest token amount does not scale with quantity, while the candy amount does.
        yield return game.AddCounters(new QuestCounter(area), GainHowQuestTokens, source, true);
    }
}
