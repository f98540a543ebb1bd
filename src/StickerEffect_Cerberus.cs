/*
 * When the opponent holds enough stars, gives the caster shield tokens and quest tokens. Shields
 * scale with the number of copies, but the quest tokens do not.
 */
using Godot;
using System.Collections.Generic;

public class StickerEffect_Cerberus : StickerEffectResource, IResolvable
{
    public int RequiredCount => int.Parse(Data.Parameters[0]);
    protected int GainHowManyShield => int.Parse(Data.Parameters[1]);
    protected int GainHowQuestTokens => int.Parse(Data.Parameters[2]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_CERBERUS", RequiredCount, GainHowManyShield * quantity, GainHowQuestTokens);
    }

    public override string GetCardSubDescription(int quantity)
    {
        return Utu.Tr("COUNTER_MULTIPLE_ICON_PREFIX", TextIcon.Shield(30)) + new ShieldCounter(Counter.Area.Global).GetDescription(1) +
        " \n" + Utu.Tr("COUNTER_MULTIPLE_ICON_PREFIX", TextIcon.Quest(30)) + new QuestCounter(Counter.Area.Global).GetDescription(1);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "quest", "on lose fav" };
    }

    public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        // The test is on the other side's stars: with RequiredCount 5 it needs the opponent to
        // hold at least 5; with fewer, nothing is given.
        if (game.GetFav(!isPlayer) < RequiredCount)
            yield break;
        var source = GetSource(isPlayer);

        // Both kinds of token go to the caster's own area.
        yield return game.AddCounters(new ShieldCounter(area), GainHowManyShield * quantity, source);
        yield return game.AddCounters<QuestCounter>(new QuestCounter(area), GainHowQuestTokens, source);
    }
}
