/*
 * Cat counter whose description depends on its area and which, when resolved against a card,
 * drives the shared cat-paw field effect to catch that card. The paw is shown when the visual
 * appears and hidden once any catch animation has finished. Resolutions wait on the paw's Catch
 * state so one catch runs at a time, and each resolution spends one from the quantity.
 */
using System;
using System.Collections;

public class CatCounter : CounterResource, ICardCounterResolvable
{
	public CatCounter(Counter.Area area) : base("Cat", area)
	{
	}

	public override CounterResource CreateNew(Counter.Area area)
	{
		return new CatCounter(area);
	}

	public override string GetDescription(int quantity)
	{
		return GetCounterDescription(quantity, Area);
	}
	
	public override string[] GetKeywords(int quantity)
	{
		return System.Array.Empty<string>();
	}

	/// <summary>
	/// Quantities of one or less use the singular text; any area other than Global and Player falls
	/// to the opponent texts.
	/// </summary>
	public static string GetCounterDescription(int quantity, Counter.Area area)
	{
		switch (area)
		{
			case Counter.Area.Global:
				if (quantity <= 1)
				{
					return Utu.Tr("COUNTER_CAT");
				}
				return Utu.Tr("COUNTER_CAT_MULTIPLE", quantity);
			case Counter.Area.Player:
				if (quantity <= 1)
				{
					return Utu.Tr("COUNTER_CAT_PLAYER");
				}
				return Utu.Tr("COUNTER_CAT_PLAYER_MULTIPLE", quantity);
			default:
				if (quantity <= 1)
				{
					return Utu.Tr("COUNTER_CAT_OPPONENT");
				}
				return Utu.Tr("COUNTER_CAT_OPPONENT_MULTIPLE", quantity);		
		}
	}
	
	public bool CardCounterResolve(Game game, Card card, out IEnumerator enumerator)
	{
		enumerator = ResolveCard(game, card);
		// Resolution is always accepted; the work happens in the returned coroutine.
		return true;
	}

	private IEnumerator ResolveCard(Game game, Card card)
	{
		if (Area == Counter.Area.Opponent && game.Opponent.Name.Contains("ELIAS"))
		{
			if (card.TryGetStickerByStickerEffectType<StickerEffect_Cat>(out _))
			{
				Achievement.HaveCatPreventEliasFromPlayingCat.Progress();
			}
		}
		var catPaw = (FieldEffect_CatPaw)Game.GetSpecialFieldEffect(SpecialFieldEffectType.CatPaw);
		// Wait out another catch in progress, then claim the paw by setting Catch before starting
		// this one.
		while (catPaw.AnimationState == FieldEffect_CatPaw.State.Catch)
			yield return null;
		catPaw.AnimationState = FieldEffect_CatPaw.State.Catch;
		// Run separately so the quantity can drop while the paw animates.
		CoroutineRunner.Run(catPaw.CatchCard(card));
		yield return AddQuantity(-1);
		//wait until the important part of the animation is over (catching the card)
		while (catPaw.HoldsCard)
			yield return null;
	}

	private IEnumerator HideCatPaw()
	{
		var catPaw = (FieldEffect_CatPaw)Game.GetSpecialFieldEffect(SpecialFieldEffectType.CatPaw);
		while (catPaw.AnimationPlayer.IsPlaying() && catPaw.AnimationState == FieldEffect_CatPaw.State.Catch)
			yield return null;
		Game.SetSpecialFieldEffectVisibility(SpecialFieldEffectType.CatPaw, false);
	}

	public override IEnumerator OnVisualRepresentationCreated()
	{
		Game.SetSpecialFieldEffectVisibility(SpecialFieldEffectType.CatPaw, true);
		yield break;
	}
	
	public override IEnumerator OnVisualRepresentationDestroyed()
	{
		CoroutineRunner.Run(HideCatPaw());
		yield break;
	}
}
