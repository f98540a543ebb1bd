/*
 * Pigeon counters build up whenever candy is lost and pay out fav once enough have gathered. While
 * the visual representation exists, handlers on both candy-gained events add one pigeon per candy
 * lost, credited to this area's side. When an increment brings the total to the fixed threshold of
 * ten, all pigeons are removed and the owner gains ten fav.
 */
using System.Collections;
using Godot;

public class PigeonCounter : CounterResource
{
    public int BloomThreshold => 10;
    public int GainHowMuchFav => 10;

    public PigeonCounter(Counter.Area area) : base("Pigeon", area)
    {
    }

    public override CounterResource CreateNew(Counter.Area area)
    {
        return new PigeonCounter(area);
    }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("COUNTER_PIGEON", new object[] { BloomThreshold, GainHowMuchFav });
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { };
    }

    public override IEnumerator OnVisualRepresentationCreated()
    {
        Game.PlayerGainedCandy += OnGainedCandy;
        Game.NPCGainedCandy += OnGainedCandy;
        yield return base.OnVisualRepresentationCreated();
    }

    public override IEnumerator OnVisualRepresentationDestroyed()
    {
        Game.PlayerGainedCandy -= OnGainedCandy;
        Game.NPCGainedCandy -= OnGainedCandy;
        yield return base.OnVisualRepresentationDestroyed();
    }

    IEnumerator OnGainedCandy(int quantity)
    {
        // Only losses count, and both sides' candy events feed this handler, so either side losing
        // candy adds pigeons to this area.
        if (quantity < 0)
        {
            Game.Source source = Area == Counter.Area.Player ? Game.Source.Player : Game.Source.Opponent;
            yield return Game.AddCounters<PigeonCounter>(new PigeonCounter(Area), Mathf.Abs(quantity), source, true);
        }
    }

    public override IEnumerator OnQuantityIncrement(int quantity)
    {
        // Example: 7 pigeons plus a loss of 4 candy makes 11, which reaches the threshold, so all
        // 11 are removed and a flat 10 fav is given, not one per pigeon.
        if (Quantity >= BloomThreshold)
        {
            bool isPlayer = Area == Counter.Area.Player;
            // Remove counters
            Game.Source source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
            yield return Game.AddCounters<PigeonCounter>(new PigeonCounter(Area), -Quantity, source, true);
            // Give fav
            yield return Game.AddFav(GainHowMuchFav, isPlayer, false, false);
        }
    }
}
