/*
 * Grants stars for every toy item the resolving side owns. The rate is 2 per toy, plus 1 for each
 * extra copy.
 */
using System;
using System.Linq;
using System.Collections;
using Godot;

public class StickerEffect_HardHat : StickerEffectResource, IResolvable
{
    public override string GetDescription(int quantity) => Utu.Tr("STICKER_HARDHAT", GetHowManyStarsPerToy(quantity));
    public override string[] GetKeywords(int quantity) => Array.Empty<string>();

    /// <summary>
    /// Quantity 1 gives 2 per toy, and quantity 3 gives 4.
    /// </summary>
    int GetHowManyStarsPerToy(int quantity) => 2 + (quantity - 1);

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // With 3 items at quantity 1, the side gains 6 stars.
        var items = (isPlayer ? game.PlayerItems : game.OpponentItems).AllItems.Count();
        yield return game.AddFav(items * GetHowManyStarsPerToy(quantity), isPlayer);
    }
}
