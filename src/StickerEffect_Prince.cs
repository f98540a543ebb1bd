/*
 * Pays off only when the resolving side's candy count is exactly RequiredCount. It then grants
 * stars, the second parameter times quantity, and adds quest counters, quantity times the third
 * parameter, to its own area.
 */
using System.Collections;
using Godot;

public class StickerEffect_Prince :
    StickerEffectResource, IResolvable
{
    public int RequiredCount => int.Parse(Data.Parameters[0]);
    protected int GainHowManyStars => int.Parse(Data.Parameters[1]);
    protected int GainHowQuestTokens => int.Parse(Data.Parameters[2]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_PRINCE",
            RequiredCount, GainHowManyStars * quantity, GainHowQuestTokens
        );
    }
    public override string GetCardSubDescription(int quantity)
    {
        var counter = new QuestCounter(Counter.Area.Global);
        return counter.GetDescription(1);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] { "quest" };
    }
    
    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        
        var candyBar = isPlayer ? game.PlayerCandyBar : game.NpcCandyBar;
        // Requires exact equality, so having either more or fewer candy skips the whole reward.
        if (candyBar.CandyCount != RequiredCount)
        {
            yield break;
        }

        // Stars are added before the quest counters.
        yield return game.AddFav(GainHowManyStars * quantity, isPlayer);

        var source = GetSource(isPlayer);

        // For example, quantity 2 with 1 token each adds 2 quest counters.
        yield return game.AddCounters<QuestCounter>(
            new QuestCounter(area), quantity * GainHowQuestTokens,
            source, true);
    }
}
