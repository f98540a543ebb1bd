/*
 * Draws cards and then ends the resolving side's turn. It stops this card's resolution and clears
 * the play queue before ending the turn.
 */
using Godot;
using System.Collections;

public partial class StickerEffect_Whistle : StickerEffectResource, IResolvable
{
	protected int DrawHowMany => int.Parse(Data.Parameters[0]);
	/// <summary>
	/// Extra copies add one card each: a parameter of 2 with quantity 3 draws 4.
	/// </summary>
	private int GetDrawHowMany(int quantity) => DrawHowMany + (quantity - 1);

	public override string GetDescription(int quantity)
	{
        return Utu.Tr("STICKER_WHISTLE", GetDrawHowMany(quantity));
    }

	public override string[] GetKeywords(int quantity)
	{
		return new string[] { "stop" };
	}

    public override int CandyCost => 0;


    public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
        yield return game.DrawCards(isPlayer, GetDrawHowMany(quantity));
        card.StopCardResolve();
        game.ClearPlayCardQueue();
        // The player's turn is ended directly, but for the opponent only the
        // StickerEndedTurnForOpponent flag is set.
        if (isPlayer) game.EndPlayerTurn(false);
        else game.StickerEndedTurnForOpponent = true;
	}
}
