/*
 * Adds cowboy-hat counters, the first parameter times quantity, credited through GetSource. Unlike
 * the area-based counters in the other effects here, the counter is built with no area argument.
 */
using Godot;
using System;
using System.Collections.Generic;

public class StickerEffect_CowboyHat : StickerEffectResource, IResolvable
{
	protected int GainHowManyHats => Int32.Parse(Data.Parameters[0]);
	public override string GetDescription(int quantity)
	{
		return Utu.Tr("STICKER_GENERIC_ADD", quantity * GainHowManyHats, "[icon=cowboyhat]");
	}
	public override string[] GetKeywords(int quantity)
	{
		return new string[] { "counters" };
	}
	public override string GetCardSubDescription(int quantity)
	{
		// The sub-text comes from a throwaway counter instance used only for its description.
		return new CowboyHatCounter().GetDescription();
	}

	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		Game.Source source = GetSource(isPlayer);
		yield return game.AddCounters<CowboyHatCounter>(
			new CowboyHatCounter(),
			GainHowManyHats * quantity,
			source, true
			);
	}
}
