/*
 * Burns the whole board. It plays the dragon special-field animation, sends fire visuals to stars,
 * bugs, fish and other counter positions, then clears fav and destroys every counter. Holographic
 * copies then add (quantity - 1) times Reward coin counters to the global area, so a single
 * holographic sticker adds none.
 */
using Godot;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class StickerEffect_Dragon : StickerEffectResource, IResolvable
{
	protected int Reward => int.Parse(Data.Parameters[0]);

	public override string GetDescription(int quantity) { 
		return this.StickerEffect != Sticker.Effect.Holographic ? Utu.Tr("STICKER_DRAGON") : Utu.Tr("STICKER_DRAGON_HOLO", (quantity-1)*this.Reward);
	}
	
	public override string[] GetKeywords(int quantity) => new [] { "counters", "fav bar" };

	public override string GetCardSubDescription(int quantity)
	{
		return this.StickerEffect != Sticker.Effect.Holographic ? string.Empty : CoinCounter.GetCounterDescription(1);
	}
	
	public System.Collections.IEnumerator Resolve(Game game, bool isPlayer, System.Int32 quantity, Card card)
	{
		// allFish receives the stars and bugs, and allBugs receives the fish. BurnWithFire takes
		// them in that order.
		var allFish = new System.Collections.Generic.List<Control>(game.GetStars());
		allFish.AddRange(game.GetBugs());
		var allBugs = new System.Collections.Generic.List<Node2D>(game.GetFish());

		// The Concat and Select are deferred, so counter positions are read when BurnWithFire
		// enumerates the sequence.
		var allOtherCounters =
			game.GetVisibleSpecialFieldEffectVFXSpawnLocations()
				.Concat(game.GetCounters().Select(c => c.GlobalPosition));
		
		var specialEffect = game.GetSpecialFieldEffect(SpecialFieldEffectType.Dragon);
		game.SetSpecialFieldEffectVisibility(SpecialFieldEffectType.Dragon, true);
		
		var anim_tree = specialEffect.GetNode<AnimationTree>("AnimationTree");
		// Switching the tree off and on again restarts its animation from the beginning.
		anim_tree.Active = false;
		anim_tree.Active = true;
		
		// Hides the effect once the fly animation ends, but only when the effect node is a
		// Control.
		anim_tree.AnimationFinished += (name) =>
		{
			if (name != "Dragon_Fly_Animation")
				return;
			
			if (specialEffect is Control control)
				control.Visible = false;
		};
		
		game.BurnWithFire(allOtherCounters, allBugs, allFish);

		yield return game.ClearFav();
		yield return game.DestroyAllCounters();
		
		if(this.StickerEffect == Sticker.Effect.Holographic) {
			var source = GetSource(isPlayer);
			// A Reward of 2 at quantity 3 adds 4 coins.
			yield return game.AddCounters<CoinCounter>(
				new CoinCounter(Counter.Area.Global),
				(quantity-1) * this.Reward,
				source: source
			);
		}
	}
}
