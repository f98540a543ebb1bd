/*
 * Converts the resolving side's candy into fav at StarsPerCandy each, up to ConvertLimit candy per
 * copy of the sticker.
 */
using System.Collections;
using System.Collections.Generic;
using Godot;

public partial class StickerEffect_Rollerblades : StickerEffectResource, IResolvable
{
    protected int StarsPerCandy { get { return int.Parse(Data.Parameters[0]); } }
    protected int ConvertLimit { get { return int.Parse(Data.Parameters[1]); } }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_GENERIC_CONVERT_EACH_UP_TO", TextIcon.Candy(), GetStarsPerCandy(quantity), TextIcon.Star(), ConvertMax(quantity));
    }

    private int GetStarsPerCandy(int quantity)
    {
        // Ignores quantity; only the conversion cap scales with copies.
        return StarsPerCandy;
    }

    private int ConvertMax(int quantity)
    {
        // e.g. ConvertLimit 3 with quantity 2 allows 6 candy.
        return ConvertLimit * quantity;
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "convert" };
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // Never takes more candy than the side holds: with a cap of 6 and 4 candy, it converts 4,
        // and StarsPerCandy 2 then grants 8; with no candy, both calls get zero.
        var convertCandy = Mathf.Min(game.GetCandyCount(isPlayer), ConvertMax(quantity));
        yield return game.AddCandy(-convertCandy, isPlayer, true);
        yield return game.AddFav(convertCandy * GetStarsPerCandy(quantity), isPlayer);
    }
}
