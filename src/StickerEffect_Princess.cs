/*
 * Pays off only when the resolving side's hand holds exactly RequiredCount cards. It then grants
 * stars, the second parameter times quantity, and adds the third parameter's number of quest
 * counters to its own area.
 */
using System.Collections;
using System.Linq;
using Godot;

public class StickerEffect_Princess :
    StickerEffectResource, IResolvable
{
    public int RequiredCount => int.Parse(Data.Parameters[0]);
    protected int GainHowManyStars => int.Parse(Data.Parameters[1]);
    protected int GainHowQuestTokens => int.Parse(Data.Parameters[2]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_PRINCESS",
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

        // Counts the cards in the resolving side's own hand.
        var hand = isPlayer ? game.PlayerHand.Cards.Count() : game.NPCHand.Cards.Count();
        // Requires an exact match, so having either more or fewer cards gives nothing.
        if (hand != RequiredCount)
        {
            yield break;
        }
        
        var source = GetSource(isPlayer);

        // Stars scale with quantity, so a parameter of 3 at quantity 2 gives 6.
        yield return game.AddFav(GainHowManyStars * quantity, isPlayer);
        // The number of quest counters is fixed by the parameter and does not scale with quantity.
        yield return game.AddCounters<QuestCounter>(
            new QuestCounter(area), GainHowQuestTokens,
            source, true);
    }
}
