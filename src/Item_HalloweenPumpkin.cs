/*
 * Gives the owner fav points equal to each candy gain by that side. OnEnable subscribes the
 * Trigger(int) overload to that side's candy event; it stores the amount and calls the
 * parameterless Trigger, which reaches OnTrigger.
 */
using System.Collections;

public class Item_HalloweenPumpkin : ItemResource
{
    int _amount;
    /// <summary>
    /// _processing is set while AddFav runs, so any candy gained during that call is dropped rather
    /// than turned into more fav.
    /// </summary>
    bool _processing;

    protected int EveryXCandiesGained
    {
        get
        {
            return 1;
        }
    }

    public override string GetDescription()
    {
        return Utu.Tr("ITEM_GENERIC_GAINFOREVERYXCANDIESGAINED", 1, "[icon=star]", EveryXCandiesGained);
    }

    public override string[] GetKeywords()
    {
        return System.Array.Empty<string>();
    }

    protected override IEnumerator OnEnable()
    {
        if (IsPlayer)
        {
            Game.PlayerGainedCandy += Trigger;
        }
        else
        {
            Game.NPCGainedCandy += Trigger;
        }
        yield break;
    }

    public override IEnumerator OnTrigger()
    {
        _processing = true;
        yield return Game.AddFav(_amount, IsPlayer);
        _processing = false;
    }

    private IEnumerator Trigger(int amount)
    {
        if (amount <= 0)
        {
            yield break;
        }
        if (_processing)
        {
            yield break;
        }
        // With EveryXCandiesGained at 1 the full amount is paid out: a gain of 3 candy gives 3
        // fav.
        _amount = amount;
        yield return Trigger();
    }
}
