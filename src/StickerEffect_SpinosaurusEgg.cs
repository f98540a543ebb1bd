/*
 * Counts down turns and then hatches every egg sticker on the card into a Spinosaurus sticker.
 * IncrementCount is the shared state: the end-of-turn hook raises it, and the descriptions show
 * IncubateTime minus it as turns left. Labels show the Spinosaurus it will become, and Resolve
 * does nothing.
 */
using System.Collections;
using System.Linq;

public class StickerEffect_SpinosaurusEgg : StickerEffectResource, IResolvable, IOnStickerEndTurnResolvable, IHoldable
{
	protected int IncubateTime => int.Parse(Data.Parameters[0]);
	
	public override int CandyCost => 0;
	public override string GetDescription(int quantity)
	{
		return Utu.Tr("STICKER_DINOSAUREGG_SPECIFIC", IncubateTime - IncrementCount);
	}

	public override string GetCardDescription(int quantity, Card card)
	{
		// The plural text shows the number of similar stickers on the card alongside the turns
		// left.
		if(SimilarStickerCount(card) == 1)
			return Utu.Tr("STICKER_DINOSAUREGG_SPECIFIC", IncubateTime - IncrementCount);
		else
			return Utu.Tr("STICKER_DINOSAUREGG_SPECIFIC_PLURAL",IncubateTime - IncrementCount, SimilarStickerCount(card));
	}

	public override string GetStickerLabel(int quantity)
	{
		// Builds a temporary Spinosaurus resource with the same effect so the label describes the
		// hatched form.
		return GameDb.StickerRepository.CreateResource("Spinosaurus", StickerEffect).GetDescription(quantity);
	}

	public override string GetStickerSubLabel(int quantity)
	{
		return GameDb.StickerRepository.CreateResource("Spinosaurus", StickerEffect).GetCardSubDescription(quantity);
	}

	/// <summary>
	/// Returns the gold and holo arguments as given, ignoring the total.
	/// </summary>
	public override int GetStickerGoldCount(int total, int holo, int gold)
	{
		return gold;
	}
	public override int GetStickerHoloCount(int total, int holo, int gold)
	{
		return holo;
	}

	public override string[] GetKeywords(int quantity)
	{
		return new[] { KeywordLibrary.HoldThisRoundKeyword_Id };
	}

	public int IncrementCount { get; set; } = 0;

	public IEnumerator OnStickerEndTurnResolvable_Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// Increases by one per end turn regardless of quantity; with IncubateTime 3, hatching
		// happens on the third call.
		IncrementCount++;
		card.UpdateAllLabels();

		if (IncrementCount >= IncubateTime)
		{

			var spawnCount = 0;

			// Uses an exact-type match, so subclasses of the egg are not hatched.
			var Spinosaurs = card.GetAllStickers().Where(x => x.Resource.GetType() == typeof(StickerEffect_SpinosaurusEgg)).ToList();
			foreach (var egg in Spinosaurs)
			{
			    egg.Play_Hatch_Animation();
	            // Yields null repeatedly until the hatch animation stops, so the replacement waits
	            // for it.
	            while (egg.AnimationPlayer.IsPlaying())
			    {
	                yield return null;
	            }				
				// The replacement keeps the egg's effect and ownership.
				card.ReplaceSticker(game, egg, "Spinosaurus", egg.StickerEffect, egg.IsOwnedByPlayer);
				spawnCount++;
			}

		}
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		yield break;

	}
}
