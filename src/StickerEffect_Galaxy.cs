/*
 * Grants GainHowManyStars per quantity to the resolving side. The same amount appears in both the
 * normal and the negated description text.
 */
using System;
using System.Collections;
using Godot;

public class StickerEffect_Galaxy : StickerEffectResource, IResolvable, INegatable
{
    protected int GainHowManyStars => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity) => Utu.Tr("STICKER_GALAXY", GainHowManyStars * quantity);
    public override string[] GetKeywords(int quantity) => Array.Empty<string>();
    public string GetNegatedDescription(int quantity) => Utu.Tr("STICKER_GALAXY_NEGATIVE", GainHowManyStars * quantity);

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // A quantity of 3 with a parameter of 2 adds 6 stars.
        yield return game.AddFav(GainHowManyStars * quantity, isPlayer);
    }
}
