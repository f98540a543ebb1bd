/*
 * Grants candy, then ends the current play outright. It stops the card's remaining resolution,
 * clears the queued plays, and ends the turn.
 */
using System.Collections;
using Godot;

public class StickerEffect_HappilyEverAfter : StickerEffectResource, IResolvable
{
    protected int GainHowManyCandy => int.Parse(Data.Parameters[0]);

    public override string GetDescription(int quantity) => Utu.Tr("STICKER_HAPPILYEVERAFTER", GainHowManyCandy*quantity);
    public override string[] GetKeywords(int quantity) => new[] {"stop"};

    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
    {
        yield return game.AddCandy(GainHowManyCandy*quantity, isPlayer);
        // These steps come after the candy, so the gain still lands before resolution halts.
        card.StopCardResolve();
        game.ClearPlayCardQueue();
        // The player's turn ends at once, while for the opponent only a flag is set.
        if (isPlayer)
            game.EndPlayerTurn(true);
        else
            game.StickerEndedTurnForOpponent = true;
    }
}
