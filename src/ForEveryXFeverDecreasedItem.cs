/*
 * Accumulates fever removed by one side and runs the item's trigger once per full step of the
 * subclass's threshold, carrying the remainder to later decreases.
 */
using System.Collections;
using Godot;

public abstract class ForEveryXFeverDecreasedItem : ItemResource
{
    protected int FeverDecreased { get; private set; }

    protected abstract int EveryXFeverDecreased { get; }

    private bool _isProcessing;

    protected override IEnumerator OnEnable()
    {
        if (IsPlayer)
        {
            Game.FeverBar.PlayerDecreasedFever += Trigger;
        }
        else
        {
            Game.FeverBar.OpponentDecreasedFever += Trigger;
        }
        yield break;
    }

    private IEnumerator Trigger(int amount)
    {
        FeverDecreased += amount;

        // Decreases arriving during triggers only add to the total; the loop rereads it, so they
        // can still fire in this same pass.
        if (_isProcessing)
        {
            yield break;
        }

        _isProcessing = true;

        while (FeverDecreased >= EveryXFeverDecreased)
        {
            FeverDecreased -= EveryXFeverDecreased;
            // Example: threshold 3 and a decrease of 7 trigger twice and keep 1.
            yield return Trigger();
        }
        _isProcessing = false;
    }
}
