/*
 * Adds quantity chicken-egg counters to the resolving side's area, credited through GetSource. Its
 * card sub-text comes from the counter's static description.
 */
using Godot;
using System;
using System.Collections.Generic;

public class StickerEffect_ChickenEgg : StickerEffectResource, IResolvable
{
	public override string GetDescription(int quantity)
	{
		return Utu.Tr("STICKER_GENERIC_ADD", quantity, "[icon=chickenegg]");
	}

	public override string GetCardSubDescription(int quantity)
	{
		return ChickenEggCounter.Description();
	}

	public override string[] GetKeywords(int quantity)
	{
		return System.Array.Empty<string>();
	}

	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// Counters go to the player or opponent area depending on who resolves the sticker, one
		// per stacked sticker.
		Counter.Area area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
		Game.Source source = GetSource(isPlayer);
		yield return game.AddCounters<ChickenEggCounter>(
			new ChickenEggCounter(
				area),
			quantity, source);
	}
}
