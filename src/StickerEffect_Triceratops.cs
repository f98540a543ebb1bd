using Godot;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// When played, adds quantity × the first data parameter shield counters to the owner's area. It
/// also supplies a negated description and a sub-description for one Global shield counter.
/// </summary>
public class StickerEffect_Triceratops : StickerEffectResource, IResolvable
{
    private int HowManyShieldTokens => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_GENERIC_ADD", quantity * HowManyShieldTokens, TextIcon.Shield(30));
    }

	/// <summary>
	/// Uses the same count as GetDescription, but with the negative string.
	/// </summary>
	public string GetNegatedDescription(int quantity)
	{
		return Utu.Tr("STICKER_GENERIC_ADD_NEGATIVE", quantity * HowManyShieldTokens, TextIcon.Shield(30));
	}

	/// <summary>
	/// Describes a single Global-area shield counter, whatever the quantity.
	/// </summary>
	public override string GetCardSubDescription(int quantity)
    {
        ShieldCounter counter = new ShieldCounter(Counter.Area.Global);
        return counter.GetDescription(1);
    }
    public override string[] GetKeywords(int quantity)
    {
        return new string[0];
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        var source = GetSource(isPlayer);
        // With 2 copies and a parameter of 3, six shield counters are added.
        yield return game.AddCounters(new ShieldCounter(area), quantity * HowManyShieldTokens, source, true);
    }
}
