/*
 * After the card's results are known, adds extra fever to the resolving side's fever bar. The
 * extra amount is a percentage, the first parameter times quantity, of the fever the card itself
 * gained.
 */
using System.Collections;
using Godot;

public class StickerEffect_PartyPotion : StickerEffectResource, ICardResultResolvable
{
    protected int BoostPercentage => int.Parse(Data.Parameters[0]);
    public override int CandyCost => 0;
    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_PARTYPOTION", BoostPercentage * quantity);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] { "boost" };
    }

    public IEnumerator CardResult_Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // Gives no bonus when the card gained zero or negative fever.
        if (card.GetCardResults(game, isPlayer).FeverGained <= 0)
        {
            yield break;
        }

        // The math is done in float and then cast to int, which truncates. For example, 25% at
        // quantity 2 is 50%, and 50% of 7 fever is 3.5, which becomes 3.
        var result = (int)((float)BoostPercentage * quantity / 100 *
                           card.GetCardResults(game, isPlayer).FeverGained);
        yield return game.FeverBar.AddFever(result, isPlayer
            ? FeverBar.FeverSource.Player
            : FeverBar.FeverSource.Opponent);
    }
}
