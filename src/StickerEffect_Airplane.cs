/*
 * On discard, draws cards for the side given by isPlayer. The parameter draw count is multiplied
 * by sticker quantity, and the description shows the same product.
 */
using System.Collections;
using Godot;

/// <summary>
/// Airplane: On Discard: Draw 5 cards
/// </summary>
public class StickerEffect_Airplane : StickerEffectResource, IOnDiscardResolvable
{
    private int DrawCount => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_AIRPLANE", quantity * DrawCount);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] { "on discard" };
    }

    public IEnumerator OnDiscard_Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        yield return game.DrawCards(isPlayer, quantity * DrawCount);
    }
}
