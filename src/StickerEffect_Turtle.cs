/*
 * Adds shield counters to the resolving side, equal to quantity times the first parameter. The
 * card sub-description comes from a global shield counter.
 */
using Godot;
using System.Collections;

public partial class StickerEffect_Turtle : StickerEffectResource, IResolvable, INegatable
{
    private int HowManyShieldTokens => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity)
	{
        // With a parameter of 2 and quantity 3, the description and Resolve both give 6 shields.
        return Utu.Tr("STICKER_GENERIC_ADD", quantity * HowManyShieldTokens, TextIcon.Shield(30));
    }

    public string GetNegatedDescription(int quantity)
	{
		// Used as the negated text, with the same amount passed to the negative add string.
		return Utu.Tr("STICKER_GENERIC_ADD_NEGATIVE", quantity * HowManyShieldTokens, TextIcon.Shield(30));
    }

	public override string GetCardSubDescription(int quantity)
	{
        return new ShieldCounter(Counter.Area.Global).GetDescription(1);
    }

	public override string[] GetKeywords(int quantity)
	{
		return new string[] { "on lose fav" };
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
        var area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        var source = GetSource(isPlayer);
        yield return game.AddCounters<ShieldCounter>(new ShieldCounter(area), quantity * HowManyShieldTokens, source);
    }
}
