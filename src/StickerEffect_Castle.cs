/*
 * Once enough tokens are on the board, gives the caster quest tokens and then boosts the stars
 * this card gained by a percentage.
 */
using Godot;
using System;
using System.Collections.Generic;


public class StickerEffect_Castle : StickerEffectResource, IResolvable
{
    public int RequiredCount => int.Parse(Data.Parameters[0]);
    protected int GainHowQuestTokens => int.Parse(Data.Parameters[1]);
    protected int BoostPercentage => int.Parse(Data.Parameters[2]);


    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_CASTLE", RequiredCount, GainHowQuestTokens, TextIcon.Star(30), quantity * BoostPercentage);
    }

    public override string GetCardSubDescription(int quantity)
    {
        return new QuestCounter(Counter.Area.Global).GetDescription(1);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "quest" };
    }

    public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;

        // Tokens in every area count towards RequiredCount; below it, neither the quest tokens nor
        // the boost is given.
        if (game.GetCounters(Counter.AreaFlags.All).Count < RequiredCount)
            yield break;
        var source = GetSource(isPlayer);
        // The number of quest tokens does not scale with quantity; only the boost percentage does.
        yield return game.AddCounters<QuestCounter>(new QuestCounter(area), GainHowQuestTokens, source);

        if (card.GetCardResults(game, isPlayer).StarsGained > 0)
        {
            var gained = card.GetCardResults(game, isPlayer).StarsGained;
            // The result is cut down to a whole number: 25% of 7 stars is 1.75, so 1 star is
            // added.
            var starMultiplierPercent = (int)((BoostPercentage * quantity / 100f) * gained);

            yield return game.AddFav(starMultiplierPercent, isPlayer);
        }
    }
}
