/*
 * Global-only counter that mirrors its quantity onto the scene's bug container, which is found
 * when the visual appears; each later change is forwarded to that container as a signed amount.
 */
using System.Collections;
using Godot;

public class BugCounter : CounterResource
{
	private BugContainer _bugContainer;

	public BugCounter(Counter.Area area = Counter.Area.Global) : base("Bug", area)
	{
	}

	public override CounterResource CreateNew(Counter.Area area)
	{
		// Any other area only logs an error, and a Global counter is returned regardless.
		if (area != Counter.Area.Global)
		{
			GD.PrintErr("Tried to create new BugCounter to Global token area");
		}
		return new BugCounter(Counter.Area.Global);
	}

	public override string GetDescription(int quantity)
	{
		return GetCounterDescription(quantity);
	}
	
	public override string[] GetKeywords(int quantity)
	{
		return System.Array.Empty<string>();
	}

	public static string GetCounterDescription(int quantity, bool isCounter = true)
	{
		if (quantity > 1)
		{
			if (!isCounter) return Utu.Tr("COUNTER_BUG_MORE");
			return Utu.Tr("COUNTER_BUG_MULTIPLE");
		}

		return Utu.Tr("COUNTER_BUG");
	}

	public override IEnumerator OnVisualRepresentationCreated()
	{
		_bugContainer = (BugContainer)Game.GetNode("%BugContainer");
		yield break;
	}

	public override IEnumerator OnQuantityIncrement(int quantity)
	{
		_bugContainer.AddBug(quantity);
		yield break;
	}

	public override IEnumerator OnQuantityDecrement(int quantity)
	{
		// Negated so the container's single add method also removes bugs; decrementing by 2 calls
		// AddBug(-2).
		_bugContainer.AddBug(-quantity);
		yield break;
	}
}
