using Godot;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// When played, the owner draws the first data parameter + (quantity − 1) cards. When the card also
/// carries a Rat sticker, a hat text animation plays while the draw runs alongside it, and the card
/// description switches to an easter-egg string. GetNegatedDescription supplies the text for its
/// negated form.
/// </summary>
public class StickerEffect_TopHat : StickerEffectResource, IResolvable, INegatable
{
	protected int DrawHowManyCards => int.Parse(Data.Parameters[0]);
    public override string GetDescription(int quantity)
    {

        return Utu.Tr("STICKER_HAMSTER", GetDrawHowManyCards(quantity));
    }

	public string GetNegatedDescription(int quantity)
	{
        return Utu.Tr("STICKER_HAMSTER_NEGATIVE", GetDrawHowManyCards(quantity));
	}

	/// <summary>
	/// Base 2 with quantity 3 gives 4 cards.
	/// </summary>
	private int GetDrawHowManyCards(int quantity)
	{
		return DrawHowManyCards + (quantity - 1);
	}

	public override string GetCardDescription(int quantity, Card card)
	{
		if (card.TryGetStickerByStickerEffectType<StickerEffect_Rat>(out var _))
		{
			return Utu.Tr("STICKER_TOPHAT_EASTEREGG", GetDrawHowManyCards(quantity));
		}
		return Utu.Tr("STICKER_HAMSTER", GetDrawHowManyCards(quantity));
	}

	public override string[] GetKeywords(int quantity)
	{
		return new string[0];
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		TextAnimation textAnimationInstance = null;

		if (card.TryGetStickerByStickerEffectType<StickerEffect_Rat>(out var _))
		{
			// A short pause before the hat text appears.
			yield return new WaitForSeconds(0.25f);

			const string path = "res://Art/VFX/VFX_Text_Hat.tscn";
			var resource = GD.Load<PackedScene>(path);
			textAnimationInstance = resource.Instantiate<TextAnimation>();
			card.TextAnimationRoot.AddChild(textAnimationInstance);
			// Offsets by half its size so the text is centred on TextAnimationRoot's origin.
			textAnimationInstance.Position = (-textAnimationInstance.Size / 2f);
			textAnimationInstance.Play_Appear();

		}

		// The draw is handed to CoroutineRunner instead of being yielded, so cards are drawn while
		// the text animation plays.
		var drawCardsRoutine = new Coroutine(game.DrawCards(isPlayer, GetDrawHowManyCards(quantity)));
		CoroutineRunner.Run(drawCardsRoutine);

		if(textAnimationInstance != null)
		{
            // Waits for the appear animation, holds for 0.75 seconds, plays the disappear
            // animation, and then detaches and frees the node.
            while (textAnimationInstance.AnimationPlayer.IsPlaying())
            {
                yield return null;
            }

            yield return new WaitForSeconds(0.75f);

            textAnimationInstance.Play_Disappear();
            while (textAnimationInstance.AnimationPlayer.IsPlaying())
            {
                yield return null;
            }
            textAnimationInstance.GetParent()?.RemoveChild(textAnimationInstance);
            textAnimationInstance.QueueFree();
        }

		// Resolve does not finish until the draw does. Without a Rat sticker, this is the only
		// wait.
		while (!drawCardsRoutine.HasCompleted)
		{
			yield return null;
		}


	}
}
