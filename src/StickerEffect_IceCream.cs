/*
 * Grants GainHowManyCandy candy per quantity to the resolving side.
 */
using System;
using System.Collections;
using Godot;

public class StickerEffect_IceCream : StickerEffectResource, IResolvable
{
    protected int GainHowManyCandy => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity) => Utu.Tr("STICKER_CHOCOLATESLAB", GainHowManyCandy * quantity);
    public override string[] GetKeywords(int quantity) => Array.Empty<string>();

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // Quantity 2 with a parameter of 3 adds 6 candy.
        yield return game.AddCandy(GainHowManyCandy * quantity, isPlayer);
    }
}
