/*
 * Adds fever equal to the first parameter times quantity to the resolving side's fever bar. The
 * description uses the same product.
 */
using System.Collections;

public class StickerEffect_Planet :
    StickerEffectResource, IResolvable
{
    protected int GainHowMuchFever => int.Parse(Data.Parameters[0]);
    public override int CandyCost => 0;
    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_PLANET", GainHowMuchFever * quantity);
    }
    public override string[] GetKeywords(int quantity)
    {
        return new[] { "fever", "fever mult" };
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // For example, a parameter of 10 at quantity 3 adds 30 fever.
        yield return game.FeverBar.AddFever(GainHowMuchFever * quantity, isPlayer
            ? FeverBar.FeverSource.Player
            : FeverBar.FeverSource.Opponent);
    }
}
