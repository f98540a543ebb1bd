/*
 * Picks random spell stickers and resolves them for the card, quantity times the trigger count.
 * Each trigger rolls a category (positive, neutral or negative) from the two percentage
 * parameters. It then draws a weighted spell id from that category's list and creates a fresh
 * effect resource for it from the repository. While the spell resolves, the wand sticker's
 * description is swapped to show it; after the animation the wand's own text is put back. Negative
 * spells resolve for the other side.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public class StickerEffect_ChaosWand : StickerEffectResource, IResolvable
{
	/// <summary>
	/// Parameters are parsed on every access, so Data.Parameters must hold at least three integer
	/// strings or Parse throws.
	/// </summary>
	protected int PositivePercentage0100 => Int32.Parse(Data.Parameters[0]);
	protected int NeutralPercentage0100 => Int32.Parse(Data.Parameters[1]);
	protected int HowManyTimesTriggers => Int32.Parse(Data.Parameters[2]);

	public override string GetDescription(int quantity)
	{
		// With quantity 2 and a trigger count of 3 the total is 6, which picks the plural text.
		int total = quantity * HowManyTimesTriggers;
		if (total > 1)
			return Utu.Tr("STICKER_CHAOSWAND_PLURAL", total);
		else
			return Utu.Tr("STICKER_CHAOSWAND");
	}

	public override string[] GetKeywords(int quantity)
	{
		return System.Array.Empty<string>();
	}

	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		for (int i = 0; i < quantity * HowManyTimesTriggers; i++)
		{
			var list = PositiveSpells;
			// RandiRange includes both ends, giving 101 outcomes from 0 to 100. With positive 60
			// and neutral 30, rolls 0..60 are positive, 61..90 neutral and 91..100 negative.
			int Type = RunInfo.RNG.RandiRange(0, 100);
			bool positive = true;

			// The thresholds are cumulative, so if the two percentages add up to 100 or more no
			// roll can be negative.
			if (Type > PositivePercentage0100 + NeutralPercentage0100)
			{
				//negative
				list = NegativeSpells;
				positive = false;
			}
			else if (Type > PositivePercentage0100)
			{
				//neutral
				list = NeutralSpells;
			}
			//else: positive

			var spell = GetRandomSpell(list);
			var StickerEffect = Sticker.Effect.None;

			// Only a roll of exactly 100 (1 in 101 outcomes) makes the created spell holographic.
			int percentage = RunInfo.RNG.RandiRange(0, 100);
			if (percentage == 100) StickerEffect = Sticker.Effect.Holographic;

			string stickerID = spell.Id;
			Game.Source source = isPlayer ? Game.Source.Player : Game.Source.Opponent; // attributes effects to proper owner
			StickerEffectResource stickerEffectResource = GameDb.StickerRepository.CreateResource(stickerID, StickerEffect); // copy sticker effect to evaluate effect

			// This is set before Resolve below so the spell's effects carry the wand owner's
			// source.
			stickerEffectResource.OverrideSource = (true, source);
			// The wand's own sticker is looked up on each trigger; the local variable on the next
			// line reuses the class name.
			Sticker chaosWandSticker = card.GetStickerByStickerEffectType<StickerEffect_ChaosWand>();
			var StickerEffect_ChaosWand = card.GetStickerEffect(chaosWandSticker);

			// The negated text is shown only when the roll is negative and the wand's displayed
			// effect object implements INegatable. Every other case falls to the spell's normal
			// description.
			if (!positive && StickerEffect_ChaosWand is INegatable negatableEffect)
			{
				// The lambdas capture stickerEffectResource, so the shown text is read from the
				// spell created in this iteration whenever the display asks for it.
				StickerEffect_ChaosWand.SetDescription(
					()=>negatableEffect.GetNegatedDescription(1),
					0, 0,
					()=>stickerEffectResource.GetTypeLabel(1),
					()=>stickerEffectResource.GetCardSubDescription(1),
					()=>stickerEffectResource.GetStickerIconLabel(1),
					()=>stickerEffectResource.GetStickerSubLabelType(1),
					()=>stickerEffectResource.GetStickerLabel(1),
					()=>stickerEffectResource.GetStickerTypeLabel(1),
					()=>0,
					()=>0,
					()=>stickerEffectResource.GetStickerSubLabel(1),
					()=>stickerEffectResource.GetStickerSubLabelType(1)
					);
			} else
			{
				StickerEffect_ChaosWand.SetDescription(
					() => stickerEffectResource.GetDescription(1),
					0, 0,
					() => stickerEffectResource.GetTypeLabel(1),
					() => stickerEffectResource.GetCardSubDescription(1),
					() => stickerEffectResource.GetStickerIconLabel(1),
					() => stickerEffectResource.GetStickerSubLabelType(1),
					() => stickerEffectResource.GetStickerLabel(1),
					() => stickerEffectResource.GetStickerTypeLabel(1),
					() => 0,
					() => 0,
					() => stickerEffectResource.GetStickerSubLabel(1),
					() => stickerEffectResource.GetStickerSubLabelType(1));
			}

			// The activation animation starts before the spell resolves, and the wait below lets
			// it finish.
			StickerEffect_ChaosWand.Play_StickerEffect_Activated_Animation();
			// Spells whose resource doesn't implement IResolvable only change the display and play
			// the animation.
			if (stickerEffectResource is IResolvable resolvableEffect)
			{
				// Negative spells flip isPlayer so they act on the other side. Each spell resolves
				// with quantity 1, and its coroutine is yielded so it finishes before the wait.
				yield return resolvableEffect.Resolve(game, positive ? isPlayer : !isPlayer, 1, card); // proc individually
			}
			yield return new WaitForSeconds(0.5f); // let animation play out
			while (StickerEffect_ChaosWand.AnimationPlayer.IsPlaying()) yield return null; // wait until animation is complete
			// This restores the wand's own description after each trigger; the remaining fields
			// still come from the spell just resolved.
			StickerEffect_ChaosWand.SetDescription(
				() => GetDescription(quantity), 0, 0,
				() => stickerEffectResource.GetTypeLabel(1),
				() => stickerEffectResource.GetCardSubDescription(1),
				() => stickerEffectResource.GetStickerIconLabel(1),
				() => stickerEffectResource.GetStickerSubLabelType(1),
				() => stickerEffectResource.GetStickerLabel(1),
				() => stickerEffectResource.GetStickerTypeLabel(1),
				() => 0,
				() => 0,
				() => stickerEffectResource.GetStickerSubLabel(1),
				() => stickerEffectResource.GetStickerSubLabelType(1)
				);
		}
	}

	/// <summary>
	/// Gets a random spell in the list by weight.
	/// </summary>
	public (string Id, int Weight) GetRandomSpell(List<(string Id, int Weight)> list)
	{
		// The roll runs from 1 to the total weight, and weights are subtracted in order. For
		// NeutralSpells (total 16), roll 1 gives BlackHole, rolls 2..6 give Dragon and rolls 7..11
		// give Crocodile.
		int total = GetTotalWeight(list);
		int roll = RunInfo.RNG.RandiRange(1, total);
		int rollHit = roll;
		foreach ((string Id, int Weight) e in list)
		{
			int weight = e.Weight;
			roll -= weight;
			if (roll <= 0)
			{
				return e;
			}
		}
		// This is reached only when the running subtraction never gets to zero, such as with an
		// empty list or with zero or negative weights.
		throw new System.Exception($"Failed to find random sticker. (rolled hit: {rollHit}. Total weight: {total})");
	}

	private int GetTotalWeight(List<(string Id, int Weight)> list)
	{
		return list.Sum(e => e.Weight);
	}

	/// <summary>
	/// Duplicate ids add their weights: Pterodactylus appears twice among the 26 entries, so it is
	/// picked 2 times in 26.
	/// </summary>
	public List<(string Id, int Weight)> PositiveSpells = new List<(string Id, int Weight)>()
	{
		("Galaxy", 1),
		("Stardust", 1),
		("Star", 1),
		("Bug1", 1),
		("Hamster", 1),
		("Poop", 1),
		("Snake", 1),
		("Walrus", 1),
		("Rainbow", 1),
		("Cookie", 1),
		("ChocolateSlab", 1),
		("TopHat",1),
		("Squirrel",1),
		("AntNest",1),
		("Mouse",1),
		("Shell",1),
		("Shield",1),
		("Turtle",1),
		("Triceratops",1),
		("Pterodactylus",1),
		("Pterodactylus",1),
		("Cockroach",1),
		("Scorpion",1),
		("Rollerblades",1),
		("Lobster",1),
		("Shrimp",1),
	};
	/// <summary>
	/// The weights total 16, so Dragon and Crocodile each come up 5 times in 16.
	/// </summary>
	public List<(string Id, int Weight)> NeutralSpells = new List<(string Id, int Weight)>()
	{
		("BlackHole", 1),
		("Dragon",5),
		("Crocodile",5),
		("Stegosaur",1),
		("Raccoon",1),
		("SpaceStation",1),
		("SpaceRocket",1),
		("Planet",1),
	};

	/// <summary>
	/// There are 16 entries of weight 1, each picked 1 time in 16; Resolve applies these for the
	/// opposing side.
	/// </summary>
	public List<(string Id, int Weight)> NegativeSpells = new List<(string Id, int Weight)>()
	{
		("Galaxy", 1),
		("Stardust", 1),
		("Star", 1),
		("Hamster", 1),
		("Snake", 1),
		("Walrus", 1),
		("Cookie", 1),
		("ChocolateSlab", 1),
        ("TopHat",1),
        ("Squirrel",1),
		("Shell", 1),
		("Shield", 1),
        ("Turtle",1),
        ("Triceratops",1),
        ("Cockroach",1),
        ("Scorpion",1),
	};
}
