/*
 * Monocle sticker: adds fever equal to the resolving side's current fav times quantity.
 */
using Godot;
using System.Collections;

public class StickerEffect_Monocle: StickerEffectResource, IResolvable
{
    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_MONOCLE", quantity);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new []{"fever", "fever mult"};
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        var fav = game.GetFav(isPlayer);
        // Fever is credited to the resolving side. A fav of 5 at quantity 2 adds 10.
        yield return game.FeverBar.AddFever(fav * quantity, isPlayer ? FeverBar.FeverSource.Player : FeverBar.FeverSource.Opponent);
    }
}
