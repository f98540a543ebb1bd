/*
 * Spends fav to buy quest counters. ConvertHowManyStars per copy is paid first, then
 * GainHowManyQuestTokens per copy are added to the resolving side's area.
 */
using Godot;
using System.Collections;
using System.Collections.Generic;

public partial class StickerEffect_Rune : StickerEffectResource, IResolvable
{
    public int ConvertHowManyStars { get { return int.Parse(Data.Parameters[0]); } }
    protected int GainHowManyQuestTokens { get { return int.Parse(Data.Parameters[1]); } }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_GENERIC_CONVERT", ConvertHowManyStars * quantity, TextIcon.Star(), GainHowManyQuestTokens * quantity, TextIcon.Quest());
    }

    public override string GetCardSubDescription(int quantity)
    {
        return new QuestCounter(Counter.Area.Global).GetDescription(1);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { };
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        Counter.Area area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        // All or nothing: a side that cannot pay the full cost gets nothing, e.g. a cost of 3 with
        // quantity 2 needs at least 6 fav.
        if (game.GetFav(isPlayer) < ConvertHowManyStars * quantity)
        {
            yield break;
        }
        // Paid before the counters are added; the check above keeps the payment from exceeding the
        // side's fav.
        yield return game.AddFav(-ConvertHowManyStars * quantity, isPlayer);
        Game.Source source = GetSource(isPlayer);
        // e.g. parameter 1 with quantity 2 adds 2 quest counters.
        yield return game.AddCounters<QuestCounter>(new QuestCounter(area), quantity * GainHowManyQuestTokens, source, true);
    }
}
