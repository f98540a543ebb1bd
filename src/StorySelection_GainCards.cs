/*
 * Adds a number of new random cards to the player's deck. The count comes from the first
 * parameter, and every card is created without sticker effects.
 */
using Godot;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class StorySelection_GainCards : StorySelection
{
    int GainCards => int.Parse(Entry.Parameters[0]);

    public override IEnumerator Run()
    {
        for (int i = 0; i < GainCards; i++)
        {
            var card = CardFactory.Create(GameDb.CardBaseRepository.GetRandomCardBaseId(), Array.Empty<(string, Sticker.Effect)>(), true);
            RunInfo.PlayerCards.Add(card);
        }
        yield break;
    }
}
