/*
 * Converts shield counters on the resolving side into fav, HowManyStarsPerShield each, up to a
 * limit that grows with extra copies.
 */
using System.Collections;
using System.Collections.Generic;
using Godot;

public partial class StickerEffect_Racket : StickerEffectResource, IResolvable
{
    protected int HowManyStarsPerShield { get { return int.Parse(Data.Parameters[0]); } }
    protected int HowManyTimes { get { return int.Parse(Data.Parameters[1]); } }

    public override string GetDescription(int quantity)
    {
        return Utu.Tr("STICKER_GENERIC_CONVERT_EACH_UP_TO", "[icon=shield]", HowManyStarsPerShield, "[icon=star]",
            GetHowManyTimes(quantity));
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "convert" };
    }

    int GetHowManyTimes(int quantity)
    {
        // Each extra copy adds half the base limit, using integer division: base 4 with quantity 3
        // gives 4 + 2 * 2 = 8, while base 1 gains nothing from extra copies because 1 / 2 is 0.
        return HowManyTimes + (HowManyTimes / 2) * (quantity - 1);
    }

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        Counter.AreaFlags areaFlags = isPlayer ? Counter.AreaFlags.Player : Counter.AreaFlags.Opponent;
        int shields = game.GetCounterCountOfType<ShieldCounter>(areaFlags);
        Counter.Area area = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        Game.Source source = GetSource(isPlayer);
        // Never converts more shields than exist; with no shields, both calls below run with zero.
        int convertShieldsCount = Mathf.Min(shields, GetHowManyTimes(quantity));

        // Shields are removed by adding a negative count, and this happens before fav is granted.
        yield return game.AddCounters<ShieldCounter>(new ShieldCounter(area), -convertShieldsCount, source, true);
        yield return game.AddFav(convertShieldsCount * HowManyStarsPerShield, isPlayer);
    }
}
