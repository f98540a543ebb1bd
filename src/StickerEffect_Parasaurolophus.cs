/*
 * Gives a chance of quantity times the first parameter, out of 100, to trigger a lucky proc when
 * another sticker on the card resolves. On success, the resolved sticker and this sticker play
 * their lucky procs together, and then the resolved sticker's effect runs. The description shows
 * the same chance, capped at 100.
 */
using System.Collections;
using System.Linq;
using Godot;

public class StickerEffect_Parasaurolophus :
    StickerEffectResource, IOnStickerResolveResolvable
{
    protected int Percentage0100 => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_CLOVER",
            Mathf.Min(100, quantity * Percentage0100)
        );
    }
    
    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "lucky" };
    }

    public IEnumerator OnStickerResolve_Resolve(
        Game game, bool isPLayer, int resolvedQuantity, Card card,
        Sticker resolvedSticker, int resolvedStickerIndex,
        IEnumerator stickerEffect, int quantity)
    {
        // RandiRange is inclusive, so it rolls 1 to 100. With quantity 2 and a parameter of 30,
        // rolls 1 to 30 and 31 to 60 both pass, giving 60 in 100. A product of 100 or more always
        // passes. On a failed roll, the passed stickerEffect is not yielded here.
        if (RunInfo.RNG.RandiRange(1, 100) <= quantity * Percentage0100)
        {
            yield return CoroutineRunner.WaitAll(new IEnumerator[] {
                card.ProcLucky(resolvedSticker),
                card.ProcLucky(
                    card.GetStickerByStickerEffectType<StickerEffect_Parasaurolophus>()
                )
            });
            yield return stickerEffect;
        }
    }
}
