using System.Collections;

public interface IOnStickerEndTurnResolvable
{
    /// <summary>
    /// Same arguments as the other card resolve hooks.
    /// </summary>
    IEnumerator OnStickerEndTurnResolvable_Resolve(Game game, bool isPlayer, int quantity, Card card);
}
