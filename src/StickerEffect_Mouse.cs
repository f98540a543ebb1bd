/*
 * Mouse sticker: gives the resolving side candy and then card draws, both multiplied by quantity.
 */
using Godot;
using System.Collections;

public class StickerEffect_Mouse : StickerEffectResource, IResolvable
{
    protected int DrawHowManyCards
    {
        get { return int.Parse(this.Data.Parameters[0]); }
    }
    
    protected int GainHowManyCandy
    {
        get { return int.Parse(this.Data.Parameters[1]); }
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_MOUSE", quantity * GainHowManyCandy, quantity * DrawHowManyCards);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[0];
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // Candy comes before the draw. Parameters of 1 card and 2 candy at quantity 2 give 4 candy
        // and 2 cards.
        yield return game.AddCandy(quantity * GainHowManyCandy, isPlayer);
        yield return game.DrawCards(isPlayer, quantity * DrawHowManyCards);
    }
}
