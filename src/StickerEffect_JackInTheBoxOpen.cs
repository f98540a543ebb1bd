/*
 * When drawn, takes RemoveHowManyStars per quantity from the drawing side and gives
 * GiveHowManyStars per quantity to the other side.
 */
using System.Collections;
using Godot;

public class StickerEffect_JackInTheBoxOpen : StickerEffectResource, IOnDrawResolvable, ITempCard
{
    int RemoveHowManyStars => int.Parse(Data.Parameters[0]);
    int GiveHowManyStars => int.Parse(Data.Parameters[1]);
    public override string GetDescription(int quantity) => Utu.Tr("STICKER_JACKINTHEBOXOPEN", RemoveHowManyStars*quantity, GiveHowManyStars*quantity);
    public override string[] GetKeywords(int quantity) => new[] {"on draw", "temporary"};

    public IEnumerator OnDraw_Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // The loss is applied as a negative gain.
        yield return game.AddFav(-RemoveHowManyStars*quantity, isPlayer);
        // The gain then goes to the other side.
        yield return game.AddFav(GiveHowManyStars*quantity, !isPlayer);
    }
}
