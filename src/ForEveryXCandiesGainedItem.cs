/*
 * Accumulates candy gained by one side and runs the shared trigger with HowManyTimes holding how
 * many whole steps of the subclass's threshold were consumed; the remainder carries over.
 */
using System.Collections;
using Godot;

public abstract class ForEveryXCandiesGainedItem : ItemResource
{
    protected int CandiesGained { get; private set; }

    protected int HowManyTimes { get; private set; }

    protected abstract int EveryXCandiesGained { get; }

    private bool _isProcessing;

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

    private IEnumerator Trigger(int amount)
    {
        CandiesGained += amount;
        // Gains arriving while a trigger runs only add to the total and are counted by the next
        // gain that passes this guard.
        if (_isProcessing)
        {
            yield break;
        }
        _isProcessing = true;
        HowManyTimes = 0;
        // Example: step 5 and total 12 leave 2 with HowManyTimes 2; Trigger runs after the loop
        // even when HowManyTimes is 0.
        while (CandiesGained >= EveryXCandiesGained)
        {
            CandiesGained -= EveryXCandiesGained;
            HowManyTimes++;
        }

        yield return Trigger();

        _isProcessing = false;
    }
}
