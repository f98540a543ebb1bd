/*
 * Global counter that counts itself down. While its visual exists it is hooked to both turn-end
 * events, so every player or opponent turn end removes one.
 */
using System.Collections;

public class CandyTaxCounter : CounterResource
{
	public CandyTaxCounter() : base("CandyTax", Counter.Area.Global)
	{
	}

	public override CounterResource CreateNew(Counter.Area area)
	{
		return new CandyTaxCounter();
	}

	public override string GetDescription(int quantity)
	{
		return Utu.Tr("COUNTER_CANDYTAX", quantity);
	}
	
	public override string[] GetKeywords(int quantity)
	{
		return System.Array.Empty<string>();
	}

	public override IEnumerator OnVisualRepresentationCreated()
	{
		Game.PlayerTurnEnded += OnTurnEnded;
		Game.OpponentTurnEnded += OnTurnEnded;
		yield break;
	}

	public override IEnumerator OnVisualRepresentationDestroyed()
	{
		// Unsubscribing mirrors the subscription; otherwise a recreated visual would add a second
		// handler and count down twice per turn.
		Game.PlayerTurnEnded -= OnTurnEnded;
		Game.OpponentTurnEnded -= OnTurnEnded;
		yield break;
	}

	private IEnumerator OnTurnEnded()
	{
		yield return AddQuantity(-1);
	}
}
