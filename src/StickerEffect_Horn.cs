/*
 * Runs after the card's results are computed. It adds extra fever equal to a percentage of the
 * fever the card gained, sent to the resolving side's fever source.
 */
using System.Collections;

public class StickerEffect_Horn : StickerEffectResource, ICardResultResolvable
{
    protected int BoostPercentage => int.Parse(Data.Parameters[0]);
    public override string GetDescription(int quantity) => Utu.Tr("STICKER_PARTYPOTION", BoostPercentage*quantity);
    public override string[] GetKeywords(int quantity) => new[] {"boost"};
    public IEnumerator CardResult_Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // No boost applies unless the card gained fever.
        if (card.GetCardResults(game, isPlayer).FeverGained <= 0)
            yield break;
        // The float product is truncated. For example, 50% at quantity 1 on 7 fever adds 3.
        var fever = (int)(BoostPercentage*quantity/100f*card.GetCardResults(game, isPlayer).FeverGained);
        yield return game.FeverBar.AddFever(fever, isPlayer ? FeverBar.FeverSource.Player : FeverBar.FeverSource.Opponent);
    }
}
