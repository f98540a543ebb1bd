/*
 * Moves one card in the player's draw pile to index Count, which is one past the last position.
 * The card chosen is the first one carrying a sticker whose id equals the entry's Dialogue1, which
 * holds a sticker id for this step. The checkpoint completes at once, with no dialogue and no
 * frame wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Checkpoint_CombatForceDeckOrder : TutorialCheckpoint
{
    public override IEnumerator RunCheckpoint(TutorialCheckpointRepository.TutorialCheckpointRepositoryEntry entry, TutorialRunner.TutorialParameters tutorialParameters)
    {   
        Game game = (Game)Event;
        Card card = game.PlayerDraw.Cards.FirstOrDefault(x => x.GetAllStickers().Any(s => s.StickerId == entry.Dialogue1));
        int cardIndex = game.PlayerDraw.Cards.ToList().IndexOf(card);
        // The target index equals the pile's count, one past the last valid position.
        game.PlayerDraw.InsertCardFromIndexToIndex(cardIndex, game.PlayerDraw.Cards.Count());
        TutorialRunner.CompleteCheckpoint(entry.Id);

        // Ends the coroutine in the same step in which it was started.
        yield break;
    }
}
