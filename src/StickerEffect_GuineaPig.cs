/*
 * Grants stars and then draws cards for the resolving side, with both amounts multiplied by
 * quantity.
 */
using System.Collections;
using Godot;

public class StickerEffect_GuineaPig : StickerEffectResource, IResolvable
{
    protected int DrawHowManyCards => int.Parse(Data.Parameters[0]);
    protected int GainHowManyStars => int.Parse(Data.Parameters[1]);

    public override string GetDescription(int quantity) =>
        Utu.Tr("STICKER_GUINEAPIG", quantity*GainHowManyStars, quantity*DrawHowManyCards);
    
    public override string[] GetKeywords(int quantity) => new string[] {};

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // The stars are granted before the draw begins.
        yield return game.AddFav(quantity*GainHowManyStars, isPlayer);
        yield return game.DrawCards(isPlayer, quantity*DrawHowManyCards);
    }
}
