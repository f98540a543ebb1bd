/*
 * Counts cards one side plays and runs the item's trigger on every Nth play, N set by the
 * subclass, recording the completing card in PlayedCard.
 */
using System.Collections;
using Godot;

public abstract class ForEveryXCardsPlayedItem : ItemResource
{
    protected int CardsPlayed { get; private set; }

    protected Card PlayedCard { get; private set; }

    protected abstract int EveryXCardsPlayed { get; }

    protected override IEnumerator OnEnable()
    {
        if (IsPlayer)
        {
            Game.PlayerPlayedCard += Trigger;
        }
        else
        {
            Game.OpponentPlayedCard += Trigger;
        }
        yield break;
    }

    private IEnumerator Trigger(Card card)
    {
        CardsPlayed++;

        if (CardsPlayed < EveryXCardsPlayed)
        {
            yield break;
        }

        // PlayedCard is set just before triggering so OnTrigger can read it; with a threshold of
        // 2, plays 2 and 4 fire.
        CardsPlayed = 0;
        PlayedCard = card;
        yield return Trigger();
    }
}
