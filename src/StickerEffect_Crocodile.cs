/*
 * The crocodile has two roles. Resolving it plays a bite animation on a shared field effect and
 * destroys every counter in all areas. With two or more crocodiles on a card, any other sticker
 * that resolves gets a chance to run its effect once more: 5 percent per crocodile beyond the
 * first, capped at 100.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;

public class StickerEffect_Crocodile : StickerEffectResource, IResolvable, IOnStickerResolveResolvable
{
	protected int Percentage0100 => 5;

	public int GetPercentage0100(int quantity)
	{
		// Quantity 1 gives 0, quantity 3 gives 10, and quantity 21 or more gives 100.
		return Mathf.Clamp((quantity - 1) * Percentage0100, 0, 100);
	}
	public override string GetDescription(int quantity)
	{
		if (quantity > 1)
			return Utu.Tr("STICKER_CROCODILE_PLURAL", GetPercentage0100(quantity));
		else
			return Utu.Tr("STICKER_CROCODILE");
	}

	public override string[] GetKeywords(int quantity)
	{
		return new string[] { "counters", "fav bar" };
	}

	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// The field effect is made visible here and hidden again by the finish handler below.
		game.SetSpecialFieldEffectVisibility(SpecialFieldEffectType.Crocodile, true);

		Control crocodileEffect = (Control)game.GetSpecialFieldEffect(SpecialFieldEffectType.Crocodile);
		var animationTree = (AnimationTree)crocodileEffect.GetNode("AnimationTree");
		// Toggling Active off and then on restarts the tree, so the bite plays from its start.
		animationTree.Active = false;
		animationTree.Active = true;

		bool animationDone = false;

		// Only the finish of the bite animation sets the flag and hides the effect; other
		// animation names are ignored.
		animationTree.AnimationFinished += (name) =>
		{
			if (name == "Crocodile_Bite_Animation")
			{
				animationDone = true;
				crocodileEffect.Visible = false;
			}
		};
		// Counters are destroyed 0.125 seconds into the animation rather than at its end.
		yield return new WaitForSeconds(0.125f);
		yield return game.DestroyAllCounters(Counter.AreaFlags.All);

		// Waits one frame at a time; if the bite animation never reports finishing, this coroutine
		// doesn't end.
		while (!animationDone)
		{
			yield return null;
		}
	}

	public System.Collections.IEnumerator OnStickerResolve_Resolve(Game game, bool isPlayer, int resolvedQuantity, Card card,
		Sticker resolvedSticker, int resolvedStickerIndex, System.Collections.IEnumerator stickerEffect, int quantity)
	{
		// With a single crocodile the percentage would be 0, so that case is skipped before
		// rolling.
		if (quantity > 1)
		{
			if (RunInfo.RNG.RandiRange(1, 100) <= GetPercentage0100(quantity))
			{
				yield return CoroutineRunner.WaitAll(
					card.ProcLucky(resolvedSticker),
					card.ProcLucky(card.GetStickerByStickerEffectType<StickerEffect_Crocodile>()));
				yield return stickerEffect;
			}
		}
	}
}
