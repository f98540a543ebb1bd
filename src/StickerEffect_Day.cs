/*
 * When the card is drawn, clears every night counter in all areas by adding its quantity back as a
 * negative amount. It then adds two day counters per stacked sticker for the side that drew.
 */
using Godot;
using System.Collections.Generic;
using System.Linq;

public class StickerEffect_Day : StickerEffectResource, IOnDrawResolvable
{
	private int HowManyTokens => 2;
	public override string GetDescription(int quantity)
	{
		return Utu.Tr("GENERIC_ONDRAW_REMOVETHENADD", "[icon=night]", HowManyTokens * quantity, "[icon=day]");
	}

	public override string GetCardSubDescription(int quantity)
	{
		return new DayCounter().GetDescription();
	}

	public override string[] GetKeywords(int quantity)
	{
		return new string[] { "on draw", "counters" };
	}

	public System.Collections.IEnumerator OnDraw_Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		Game.Source source = GetSource(isPlayer);

		foreach (var c in game.GetCounters(Counter.AreaFlags.All))
		{
			if (c.CounterResource is NightCounter)
			{
				// Adding minus the stack's quantity cancels that night stack.
				yield return game.AddCounters<CounterResource>(c.CounterResource, -c.Quantity, source, true);
			}
		}

		// Day counters are added after all night stacks have been cleared.
		yield return game.AddCounters<DayCounter>(new DayCounter(), HowManyTokens * quantity, source, true);
	}
}
