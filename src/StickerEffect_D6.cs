/*
 * Adds fav to both sides, each from its own uniform roll between quantity and six times quantity.
 * It is one range roll, not a sum of dice, so every total is equally likely.
 */
using Godot;

public class StickerEffect_D6 : StickerEffectResource, IResolvable
{
	public override string GetDescription(int quantity)
	{
		return Utu.Tr("STICKER_D6", GetMinimum(quantity), GetMaximum(quantity));
	}

	private static int GetMaximum(int quantity)
	{
		return (6 * quantity);
	}

	private static int GetMinimum(int quantity)
	{
		return 1 * quantity;
	}

	public override string[] GetKeywords(int quantity)
	{
		return System.Array.Empty<string>();
	}

	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// Quantity 2 rolls anywhere from 2 to 12 for each side, the two rolls independent.
		yield return game.AddFav(RollDie(quantity), isPlayer);
		yield return game.AddFav(RollDie(quantity), !isPlayer);
	}

	private int RollDie(int quantity)
	{
		return RunInfo.RNG.RandiRange(GetMinimum(quantity), GetMaximum(quantity));
	}
}
