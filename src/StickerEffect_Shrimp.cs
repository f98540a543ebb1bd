/*
 * Adds fish and bug counters to the shared global area, each scaled by quantity, and describes
 * both counter types on the card.
 */
using System;
using System.Collections;

public class StickerEffect_Shrimp : StickerEffectResource, IResolvable
{
	protected int GainHowManyFish => int.Parse(Data.Parameters[0]);
	protected int GainHowManyBugs => int.Parse(Data.Parameters[1]);

	public override string GetDescription(int quantity)
	{
		return Utu.Tr("STICKER_GENERIC_ADD_TWO", GainHowManyFish * quantity, TextIcon.Fish(),
			GainHowManyBugs * quantity, TextIcon.Bug());
	}

	public override string[] GetKeywords(int quantity)
	{
		return Array.Empty<string>();
	}

	public override string GetCardSubDescription(int quantity)
	{
		// The sub-description stacks the fish and bug counter descriptions, each behind its own
		// icon prefix, separated by a line break.
		return Utu.Tr("COUNTER_MULTIPLE_ICON_PREFIX", TextIcon.Fish()) +
			   new FishCounter(Counter.Area.Global).GetDescription(1) +
			   " \n" +
			   Utu.Tr("COUNTER_MULTIPLE_ICON_PREFIX", TextIcon.Bug()) +
			   new BugCounter(Counter.Area.Global).GetDescription(1);
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		var source = GetSource(isPlayer);

		// Both counter types go to the global area whichever side resolves, and only the source
		// records who added them. Fish are added before bugs.
		yield return game.AddCounters(new FishCounter(Counter.Area.Global), GainHowManyFish * quantity, source);
		yield return game.AddCounters(new BugCounter(Counter.Area.Global), GainHowManyBugs * quantity, source);
	}
}
