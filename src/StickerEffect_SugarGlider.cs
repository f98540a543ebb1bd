/*
 * When played, the owner gains the first data parameter × quantity candy. Its description uses the
 * STICKER_CHOCOLATESLAB string.
 */
using Godot;
using System.Collections;
using System.Collections.Generic;

public class StickerEffect_SugarGlider : StickerEffectResource, IResolvable
{
    protected int GainHowManyCandy => int.Parse(Data.Parameters[0]);
    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_CHOCOLATESLAB", GainHowManyCandy * quantity);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[0];
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        yield return game.AddCandy(GainHowManyCandy * quantity, isPlayer, true);
    }
}
