/*
 * Destroys the opponent's candy: the first parameter times quantity is passed as a negative
 * AddCandy for the other side. It also gives a negated description.
 */
using Godot;
using System.Collections;

public partial class StickerEffect_Walrus : StickerEffectResource, IResolvable, INegatable
{
    protected int DestroyHowManyCandy => int.Parse(Data.Parameters[0]);


	public override string GetDescription(int quantity)
	{
        return Utu.Tr("STICKER_WALRUS", DestroyHowManyCandy * quantity);
    }

	public override string[] GetKeywords(int quantity)
	{
		return new string[] {  };
	}

	public string GetNegatedDescription(int quantity)
	{
		return Utu.Tr("STICKER_WALRUS_NEGATIVE", DestroyHowManyCandy * quantity);
    }

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// The amount is negated and the side is flipped with !isPlayer, so the loss lands on the
		// opponent of whoever resolved the card.
		yield return game.AddCandy(-DestroyHowManyCandy * quantity, !isPlayer, true);
    }
}
