/*
 * Gives the caster stars for each distinct kind of token on the board, in any area.
 */
using Godot;
using System.Collections.Generic;


public class StickerEffect_BowlerHat : StickerEffectResource, IResolvable
{
    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_BOWLERHAT", GetHowManyStarsForEachDifferentToken(quantity));
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "counters" };
    }

    private int GetHowManyStarsForEachDifferentToken(int quantity)
    {
        // Two stars per kind of token, plus one more for each copy past the first.
        return 2 + (quantity - 1);
    }


    public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var uniqueTokes = 0;
        // Counts distinct counter Ids, so tokens of kinds A, A and B make 2. With two copies that
        // gives 2 × 3 = 6 stars.
        HashSet<string> counted = new HashSet<string>();
        foreach (var c in game.GetCounters(Counter.AreaFlags.All))
        {
            if (counted.Add(c.Id))
            {
                ++uniqueTokes;
            }
        }

        yield return game.AddFav(uniqueTokes * GetHowManyStarsForEachDifferentToken(quantity), isPlayer);
    }

}
