/*
 * Discards the resolving side's whole hand, pays stars per discarded card scaled by quantity, then
 * draws a fixed number of cards.
 */
using System.Collections;
using Godot;

public class StickerEffect_Helicopter : StickerEffectResource, IResolvable
{
    public int DrawHowManyCards => int.Parse(Data.Parameters[0]);
    public int GainHowMuchFavPerCardDiscarded => int.Parse(Data.Parameters[1]);

    public override string GetDescription(int quantity) => Utu.Tr("STICKER_HELICOPTER", GainHowMuchFavPerCardDiscarded*quantity, DrawHowManyCards);
    public override string[] GetKeywords(int quantity) => new string[] {};

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        int discardCount = 0;
        // The callback runs once per discarded card, so discardCount equals the hand size
        // discarded. An empty hand pays 0.
        yield return game.DiscardAllCards(isPlayer,
            _ =>
        {
            discardCount++;
        });
        yield return game.AddFav(discardCount * GainHowMuchFavPerCardDiscarded * quantity, isPlayer);
        // The draw count is not multiplied by quantity.
        yield return game.DrawCards(isPlayer, DrawHowManyCards);
    }
}
