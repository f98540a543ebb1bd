/*
 * Loon sticker: converts up to a capped number of the resolving side's candy into global fish
 * counters. Candy is removed first. The fish amount is then computed from the candy actually
 * taken, not from the cap.
 */
using Godot;
using System.Collections;

public class StickerEffect_Loon : StickerEffectResource, IResolvable
{
    protected int GainFishPerCandy
    {
        get { return int.Parse(this.Data.Parameters[0]); }
    }
    
    protected int UpToHowManyTimes
    {
        get { return int.Parse(this.Data.Parameters[1]); }
    }

    public override int CandyCost
    {
        get { return 0; }
    }

    public override string GetDescription(int quantity)
    {
        // Only the per-candy rate scales with quantity; the conversion cap stays at the parameter
        // value.
        return Utu.Tr("STICKER_LOON", GainFishPerCandy + (quantity - 1), UpToHowManyTimes);
    }

    public override string GetCardSubDescription(int quantity)
    {
        return FishCounter.GetCounterDescription(1);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new []{"convert"};
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        // With 2 candy and a cap of 5, only 2 candy are converted.
        var candyToConvert = Mathf.Min(game.GetCandyCount(isPlayer), UpToHowManyTimes);
        yield return game.AddCandy(-candyToConvert, isPlayer);
        // Extra copies raise the per-candy rate by one fish each, so no fish
        // come without candy.
        var fishAmount = (GainFishPerCandy + (quantity - 1)) * candyToConvert;
        var source = GetSource(isPlayer);
        yield return game.AddCounters(new FishCounter(Counter.Area.Global), fishAmount, source, true);
    }
}
