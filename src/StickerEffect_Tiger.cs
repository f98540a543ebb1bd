using Godot;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A hold sticker whose star payout grows with each end turn. The end-turn resolver only increments
/// IncrementCount and refreshes labels. Resolve then grants StarGain, so the payout depends on how
/// many end turns passed before the card was played.
/// </summary>
public class StickerEffect_Tiger : StickerEffectResource, IResolvable, IOnStickerEndTurnResolvable, IHoldable
{
	protected int StartStars => int.Parse(Data.Parameters[0]);
	protected int StarIncrement => int.Parse(Data.Parameters[1]);
    public override string GetDescription(int quantity)
	{ 
        return Utu.Tr("STICKER_TIGER", StarGain(quantity), StarIncrement * quantity);
    }

    public override string[] GetKeywords(int quantity)
    {
        return new string[] { "hold" };
    }

    /// <summary>
    /// Only the growth scales with quantity. With a start of 2, an increment of 1, 2 copies and 3
    /// end turns, this gives 2 + 3 × 1 × 2 = 8.
    /// </summary>
    int StarGain(int quantity)
    {
        return StartStars + (IncrementCount * StarIncrement * quantity);
    }

    #region Holdable
    /// <summary>
    /// Number of end turns held, starting at 0.
    /// </summary>
    public int IncrementCount { get; set; } = 0;
    #endregion


    #region OnStickerEndTurn
    /// <summary>
    /// Grants nothing here; it only advances the counter and updates the shown numbers.
    /// </summary>
    public IEnumerator OnStickerEndTurnResolvable_Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		IncrementCount++;
		card.UpdateAllLabels();
		yield break;
	}
    #endregion

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
        yield return game.AddFav(StarGain(quantity), isPlayer, false, false);
    }
}
