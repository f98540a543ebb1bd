/*
 * When the card is discarded, grants CandyQuantity candy per quantity to the discarding side.
 */
using System.Collections;
using Godot;

public class StickerEffect_IceCreamTruck : StickerEffectResource, IOnDiscardResolvable
{
    int CandyQuantity => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity) => Utu.Tr("STICKER_ICECREAMTRUCK", quantity*CandyQuantity);
    public override string[] GetKeywords(int quantity) => new[] {"on discard"};

    public IEnumerator OnDiscard_Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        yield return game.AddCandy(quantity*CandyQuantity, isPlayer);
    }
}
