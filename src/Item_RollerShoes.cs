/*
 * Gives the owner one fav point for every two fever added by either side. The Trigger(int)
 * overload, hooked to both fever-increase events, accumulates amounts in FeverIncreased and
 * converts whole steps of 2 into HowManyTimes; OnTrigger then pays out that many.
 */
using System.Collections;

public class Item_RollerShoes : ForEveryXFeverIncreasedItem
{
    private bool _isProcessing;

    protected int FeverIncreased { get; private set; }
    protected int EveryXFeverIncreased => 2;
    protected int HowManyTimes { get; private set; }

    public override string GetDescription()
    {
        return Utu.Tr("ITEM_GENERIC_GAINFOREVERYXFEVERINCREASED", 1, "[icon=star]", EveryXFeverIncreased);
    }

    public override string[] GetKeywords()
    {
        return new string[] { "fever", "fever mult" };
    }

    public override IEnumerator OnTrigger()
    {
        yield return Game.AddFav(HowManyTimes, IsPlayer);
    }

    protected override IEnumerator OnEnable()
    {
        Game.FeverBar.PlayerIncreasedFever += Trigger;
        Game.FeverBar.OpponentIncreasedFever += Trigger;
        yield break;
    }

    private IEnumerator Trigger(int amount)
    {
        if (amount <= 0)
        {
            yield break;
        }

        FeverIncreased += amount;
        // While a payout runs, new amounts are still added to FeverIncreased, but they are
        // converted only on the next call after _isProcessing clears.
        if (_isProcessing)
        {
            yield break;
        }

        _isProcessing = true;
        HowManyTimes = 0;
        // For example, a carried 1 plus an increase of 4 gives 5: two steps, so HowManyTimes is 2
        // and 1 is carried over.
        while (FeverIncreased >= EveryXFeverIncreased)
        {
            FeverIncreased -= EveryXFeverIncreased;
            HowManyTimes++;
        }

        yield return Trigger();

        _isProcessing = false;
    }
}
