/*
 * Counts cards drawn by one side and runs the item's trigger on every Nth draw, N set by the
 * subclass, exposing the card that completed the count.
 */
using System.Collections;
using Godot;

public abstract class ForEveryDrawXCardsItem : ItemResource
{
    protected int CardsDrawn { get; private set; }

    protected Card CardDrawn { get; private set; }

    protected abstract int EveryXCardsDrawn { get; }

    protected override IEnumerator OnEnable()
    {
        if (IsPlayer)
        {
            Game.PlayerDrawedCard += Trigger;
        }
        else
        {
            Game.NPCDrawedCard += Trigger;
        }
        yield break;
    }

    private IEnumerator Trigger(Card card)
    {
        CardsDrawn++;

        if (CardsDrawn < EveryXCardsDrawn)
        {
            yield break;
        }

        // The counter is at least 1 after incrementing, so a threshold of 1 or less fires on every
        // draw.
        CardsDrawn = 0;
        CardDrawn = card;
        yield return Trigger();
    }
}
