using System.Collections;

public interface IOnStickerResolveResolvable
{
    /// <summary>
    /// Runs when another sticker on the card resolves; stickerEffect is that sticker's coroutine.
    /// </summary>
    IEnumerator OnStickerResolve_Resolve(Game game, bool isPlayer, int resolvedQuantity, Card card,
        Sticker resolvedSticker, int resolvedStickerIndex, IEnumerator stickerEffect, int quantity);
}
