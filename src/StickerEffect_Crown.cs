/*
 * Rewards a card that shows exactly the required number of visible stickers. It adds a fixed
 * number of quest counters to the resolving side, then lets that side remove up to the remove
 * parameter times quantity counters from any area.
 */
using Godot;
using System;
using System.Linq;

public class StickerEffect_Crown : StickerEffectResource, IResolvable
{
	protected int RequiredCount => Int32.Parse(Data.Parameters[0]);
	protected int GainHowQuestTokens => Int32.Parse(Data.Parameters[1]);
	protected int TokenRemoveCount => Int32.Parse(Data.Parameters[2]);

	public override string GetDescription(int quantity)
	{
		// Only the number of counters to remove scales with quantity; the required count and quest
		// reward don't.
		return Utu.Tr("STICKER_CROWN", RequiredCount, GainHowQuestTokens, quantity * TokenRemoveCount);
	}

	public override string GetCardSubDescription(int quantity)
	{
		return new QuestCounter(Counter.Area.Global).GetDescription();
	}

	public override string[] GetKeywords(int quantity)
	{
		return new string[] { "quest", "counters" };
	}

	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		Counter.Area area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;

		// The count must match exactly; any more or fewer visible sticker effects and nothing
		// happens.
		if (card.GetStickerEffects().Where(s => s.Visible).Count() != RequiredCount)
		{
			yield break;
		}

		Game.Source source = GetSource(isPlayer);

		// The quest counter amount is not multiplied by quantity.
		yield return game.AddCounters<QuestCounter>(
			new QuestCounter(
				area),
			GainHowQuestTokens,
			source, true);

		// The minimum of 0 lets the player remove nothing.
		yield return game.SelectCountersToRemove(isPlayer, Counter.AreaFlags.All, 0, TokenRemoveCount * quantity, null, Utu.Tr("GAME_REMOVEUPTOXTOKENS_TITLE", TokenRemoveCount * quantity));
	}
}
