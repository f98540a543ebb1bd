/*
 * If the resolving side has at least RequiredCount stars, grants coins to the global area and
 * quest tokens to the resolver's own area. Otherwise it does nothing.
 */
using System.Collections;
using Godot;

public class StickerEffect_Hydra : StickerEffectResource, IResolvable
{
    protected int RequiredCount => int.Parse(Data.Parameters[0]);
    protected int GainHowManyCoins => int.Parse(Data.Parameters[1]);
    protected int GainHowQuestTokens => int.Parse(Data.Parameters[2]);

    public override string GetDescription(int quantity) => Utu.Tr("STICKER_HYDRA", RequiredCount, GainHowManyCoins*quantity, GainHowQuestTokens);
    /// <summary>
    /// Builds two lines, one describing coin counters and one describing quest counters, each with
    /// its icon prefix.
    /// </summary>
    public override string GetCardSubDescription(int quantity) => Utu.Tr("COUNTER_MULTIPLE_ICON_PREFIX", TextIcon.Coin()) + new CoinCounter(Counter.Area.Global).GetDescription(1) + " \n"
                                                               + Utu.Tr("COUNTER_MULTIPLE_ICON_PREFIX", TextIcon.Quest()) + new QuestCounter(Counter.Area.Global).GetDescription(1);
    public override string[] GetKeywords(int quantity) => new[] {"quest"};
    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        
        // This checks only the current star total and never spends stars.
        if (game.GetFav(isPlayer) < RequiredCount)
            yield break;
        
        var source = GetSource(isPlayer);
        // Coins scale with quantity.
        yield return game.AddCounters<CoinCounter>(new CoinCounter(Counter.Area.Global), GainHowManyCoins*quantity, source);
        // Quest tokens do not scale with quantity.
        yield return game.AddCounters<QuestCounter>(new QuestCounter(area), GainHowQuestTokens, source);
    }
}
