/*
 * Picks one of the player's cards at random during setup and shows it. Run removes that card from
 * the run's list and from the scene tree, then frees it.
 */
using System.Collections;
using Godot;

public class StorySelection_LoseCard : StorySelection
{
    Card _card;

    public override void Initialize()
    {
        _card = RunInfo.PlayerCards[RunInfo.RNG.RandiRange(0, RunInfo.PlayerCards.Count - 1)];
    }

    public override bool HasCardToShow(out Card card)
    {
        card = _card;
        return true;
    }

    public override IEnumerator Run()
    {
        RunInfo.PlayerCards.Remove(_card);
        _card.GetParent()?.RemoveChild(_card);
        _card.QueueFree();
        yield break;
    }
}
