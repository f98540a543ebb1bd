/*
 * Adds two stacks one after the other: fish counters in the Global area, then shield counters in
 * the resolving side's area. Each stack is its parameter times quantity. The sub-description puts
 * both counters' texts on two lines, each after its icon.
 */
using System;
using System.Collections.Generic;
using Godot;

public class StickerEffect_Crab : StickerEffectResource, IResolvable
{
	protected int GainHowManyFish => Int32.Parse(Data.Parameters[0]);
	protected int GainHowManyShield => Int32.Parse(Data.Parameters[1]);
	public override string GetDescription(int quantity)
	{
		// With fish 2, shield 1 and quantity 3, the text shows 6 fish and 3 shields.
		return Utu.Tr("STICKER_GENERIC_ADD_TWO", GainHowManyFish * quantity, TextIcon.Fish(30), GainHowManyShield * quantity, TextIcon.Shield(30));
	}
	public override string[] GetKeywords(int quantity)
	{
		return Array.Empty<string>();
	}
	public override string GetCardSubDescription(int quantity)
	{
		// Fish text comes from a static method, while shield text comes from a Global-area
		// instance.
		return Utu.Tr("COUNTER_MULTIPLE_ICON_PREFIX", TextIcon.Fish(30))
			+ FishCounter.GetCounterDescription()
			+ "\n"
			+ Utu.Tr("COUNTER_MULTIPLE_ICON_PREFIX", TextIcon.Shield(30))
			+ new ShieldCounter(Counter.Area.Global).GetDescription();
	}

	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// The area is used only for shields; fish always go to Global, whichever side resolves.
		Counter.Area area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
		Game.Source source = GetSource(isPlayer);
		// Adding FishCounter to Counters array (store in game logic for animation)
		yield return game.AddCounters<FishCounter>(
			new FishCounter(
				Counter.Area.Global),
			GainHowManyFish * quantity,
			source, true);
		// Adding ShieldCounter to Counters array (store in game logic for animation)
		yield return game.AddCounters<ShieldCounter>(
			new ShieldCounter(area),
			GainHowManyShield * quantity,
			source, true);
	}
}
