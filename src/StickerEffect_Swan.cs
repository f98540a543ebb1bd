using Godot;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// On draw, the owner gains stars that shrink by a fixed amount per copy each time the sticker
/// activates. TimesActivated lives on the resource and is carried over by CopyValuesFrom.
/// </summary>
public class StickerEffect_Swan : StickerEffectResource, IOnDrawResolvable
{
	private int GainHowManyStars => int.Parse(Data.Parameters[0]);
	private int DecreaseForEachActivation => int.Parse(Data.Parameters[1]);
	public int TimesActivated { get; set; } = 0;
	/// <summary>
	/// Both description methods show the same figure, clamped at 0. With base 5, decrease 2 and one
	/// copy, two activations show 1 and three show 0.
	/// </summary>
	public override string GetCardDescription(int quantity, Card card)
	{
		return Utu.Tr("STICKER_SWAN",
			Mathf.Max(0, (quantity * GainHowManyStars) - (quantity * TimesActivated * DecreaseForEachActivation)),
			"[icon=star]",
			quantity * DecreaseForEachActivation
			);
	}

	public override string GetDescription(int quantity)
	{
		return Utu.Tr("STICKER_SWAN",
			Mathf.Max(0, (quantity * GainHowManyStars) - (quantity * TimesActivated * DecreaseForEachActivation)),
			"[icon=star]",
			quantity * DecreaseForEachActivation
			);
	}

	public override string[] GetKeywords(int quantity)
	{
		return new string[] { "on draw" };
	}

	/// <summary>
	/// Only the activation count is copied, and only from another Swan.
	/// </summary>
	public override void CopyValuesFrom(StickerEffectResource other)
	{
		if(other is StickerEffect_Swan swan)
		{
			TimesActivated = swan.TimesActivated;
		}
	}

	public IEnumerator OnDraw_Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		var starGain = (quantity * GainHowManyStars) - (quantity * TimesActivated * DecreaseForEachActivation);

		// A negative gain stops before counting an activation. A gain of exactly 0 still calls
		// AddFav and increments.
		if(starGain < 0) { yield break; }

		yield return game.AddFav(starGain, isPlayer, false, false);

		// The count is bumped after the gain, so the first draw pays the full amount.
		TimesActivated++;
		card.UpdateAllLabels();
	}
}
