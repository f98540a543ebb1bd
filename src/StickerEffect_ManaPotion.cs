/*
 * Mana Potion sticker: once a card's results are known, adds extra candy equal to a percentage of
 * the candy that card gains. The percentage is multiplied by quantity.
 */
using Godot;
using System.Collections;

public class StickerEffect_ManaPotion : StickerEffectResource, ICardResultResolvable
{
    protected int BoostPercentage
    {
        get { return int.Parse(this.Data.Parameters[0]); }
    }

    public override int CandyCost
    {
        get { return 0; }
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_GENERIC_BOOST", TextIcon.Candy(30), BoostPercentage * quantity);

    }

    public override string[] GetKeywords(int quantity)
    {
        return new[] {"boost"};
    }

    public IEnumerator CardResult_Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // Cards that gain no candy, or lose it, get no boost.
        if (card.GetCardResults(game, isPlayer).CandyGained <= 0)
        {
            yield break;
        }
        // The result is truncated toward zero. A 50% boost on 3 candy gives (int)1.5 = 1.
        var candyToAdd = (int) (((BoostPercentage * quantity) / 100f) * card.GetCardResults(game, isPlayer).CandyGained);
        yield return game.AddCandy(candyToAdd, isPlayer);
    }
}
