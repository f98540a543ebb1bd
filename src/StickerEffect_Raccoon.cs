/*
 * Adds CandyTaxCounter tokens for the resolving side as source, GainHowManyTokens per copy of the
 * sticker.
 */
using System.Collections;
using System.Collections.Generic;

public partial class StickerEffect_Raccoon : StickerEffectResource, IResolvable
{
    protected int GainHowManyTokens { get { return int.Parse(Data.Parameters[0]); } }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_GENERIC_ADD", GainHowManyTokens * quantity, TextIcon.CandyTax(30));
    }

    public override string GetCardSubDescription(int quantity)
    {
        // The sub-description is a fresh counter's own text for a single token.
        return new CandyTaxCounter().GetDescription(1);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { };
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        Game.Source source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
        // e.g. parameter 2 with quantity 3 adds 6 counters.
        yield return game.AddCounters<CandyTaxCounter>(new CandyTaxCounter(), quantity * GainHowManyTokens, source, true);
    }
}
