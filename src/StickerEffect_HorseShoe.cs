/*
 * Reacts when another sticker on the card resolves. A lucky roll plays the lucky animation on both
 * stickers and then runs the passed effect coroutine.
 */
using System.Collections;
using Godot;

public class StickerEffect_HorseShoe : StickerEffectResource, IOnStickerResolveResolvable
{
    protected int Percentage0100 => int.Parse(Data.Parameters[0]);
    /// <summary>
    /// The text caps the chance at 100. The roll itself tops out at 100 anyway.
    /// </summary>
    public override string GetDescription(int quantity) => Utu.Tr("STICKER_CLOVER", Mathf.Min(100, quantity*Percentage0100));
    public override string[] GetKeywords(int quantity) => new[] {"lucky"};

    public IEnumerator OnStickerResolve_Resolve(Game game, bool isPLayer, int resolvedQuantity, Card card, Sticker resolvedSticker, int resolvedStickerIndex, IEnumerator stickerEffect,
        int quantity)
    {
        // The roll is from 1 to 100 inclusive. At 25% and quantity 2, rolls of 1 to 50 trigger.
        var num = RunInfo.RNG.RandiRange(1, 100);
        if (num <= quantity*Percentage0100)
        {
            // Both lucky animations run in parallel before the effect runs.
            yield return CoroutineRunner.WaitAll(
                card.ProcLucky(resolvedSticker), 
                card.ProcLucky(card.GetStickerByStickerEffectType<StickerEffect_HorseShoe>()));
            yield return stickerEffect;
        }
    }
}
