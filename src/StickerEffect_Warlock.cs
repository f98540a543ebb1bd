/*
 * Pays stars and quest counters only when the resolving side's own area has at least
 * RequiredCount, as measured by GetShieldCounterQuantities. Stars scale with quantity. Quest
 * counters use the raw third parameter, matching the description.
 */
using Godot;
using System.Collections;

public partial class StickerEffect_Warlock : StickerEffectResource, IResolvable
{
    public int RequiredCount => int.Parse(Data.Parameters[0]);
    protected int GainHowManyStars => int.Parse(Data.Parameters[1]);
    protected int GainHowQuestTokens => int.Parse(Data.Parameters[2]);


	public override string GetDescription(int quantity)
	{
        return Utu.Tr("STICKER_WARLOCK", RequiredCount, GainHowManyStars * quantity, GainHowQuestTokens);
    }

	public override string GetCardSubDescription(int quantity)
	{
		return new QuestCounter(Counter.Area.Global).GetDescription(1);
    }

	public override string[] GetKeywords(int quantity)
	{
		return new string[] { "quest" };
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
        var flags = isPlayer ? Counter.AreaFlags.Player : Counter.AreaFlags.Opponent;
		var area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        // The flags cover only the side's own area and leave out the global area.
        var result = GetShieldCounterQuantities(game, flags);
		
		// Stopping here skips both rewards, so when the requirement fails, neither stars nor
		// quests are given.
		if (result < RequiredCount) yield break;

        yield return game.AddFav(GainHowManyStars * quantity, isPlayer);
        Game.Source source = GetSource(isPlayer);
        yield return game.AddCounters<QuestCounter>(new QuestCounter(area), GainHowQuestTokens, source);
    }
}
