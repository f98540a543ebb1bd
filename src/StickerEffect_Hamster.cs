/*
 * Draws DrawHowManyCards per quantity for the resolving side. It also supplies negated description
 * text with the same amount.
 */
using System.Collections;
using Godot;
using System;

public class StickerEffect_Hamster : StickerEffectResource, IResolvable, INegatable
{
    protected int DrawHowManyCards => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity) =>
        Utu.Tr("STICKER_HAMSTER", quantity*DrawHowManyCards);
    public override string[] GetKeywords(int quantity) => Array.Empty<string>();
    public string GetNegatedDescription(int quantity) => Utu.Tr("STICKER_HAMSTER_NEGATIVE", quantity*DrawHowManyCards);

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // A quantity of 2 with a parameter of 1 draws 2 cards.
        yield return game.DrawCards(isPlayer, quantity*DrawHowManyCards);
    }
}
