/*
 * Adds Dentist counters when the sticker resolves. The amount is the first parameter times the
 * sticker quantity, and the description text is built from the same product.
 */
using Godot;

public class StickerEffect_Dentist : StickerEffectResource, IResolvable
{
	/// <summary>
	/// Parsed from the first data parameter on every access. A parameter of 2 at quantity 3 gives 6
	/// counters, in both the text and Resolve.
	/// </summary>
	protected int GainHowManyQuestTokens => int.Parse(Data.Parameters[0]);
	public override string GetDescription(int quantity) => Utu.Tr("STICKER_GENERIC_ADD", GainHowManyQuestTokens * quantity, TextIcon.Dentist(30));
	public override string GetCardSubDescription(int quantity) => new DentistCounter().GetDescription(1);
	public override string[] GetKeywords(int quantity) => new string[] { };

	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, System.Int32 quantity, Card card)
	{
		var source = GetSource(isPlayer);
		yield return game.AddCounters<DentistCounter>(new DentistCounter(), quantity * GainHowManyQuestTokens, source: source);
	}
}
