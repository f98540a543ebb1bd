/*
 * Counts discards by one side and runs the item's shared trigger each time the count reaches the
 * subclass's threshold, exposing the card that completed the count.
 */
using System.Collections;
using Godot;

public abstract class ForEveryDiscardXCardsItem : ItemResource
{
    protected int CardsDiscarded { get; private set; }

    protected Card CardDiscarded { get; private set; }

    protected abstract int EveryXCardsDiscarded { get; }

    protected override IEnumerator OnEnable()
    {
        if (IsPlayer)
        {
            Game.PlayerDiscardedCard += Trigger;
        }
        else
        {
            Game.OpponentDiscardedCard += Trigger;
        }
        yield break;
    }

    private IEnumerator Trigger(Card card)
    {
        CardsDiscarded++;

        if (CardsDiscarded < EveryXCardsDiscarded)
        {
            yield break;
        }

        // The counter resets before triggering, so with a threshold of 3 the third, sixth and
        // ninth discards fire.
        CardsDiscarded = 0;
        CardDiscarded = card;
        yield return Trigger();
    }
}
