using Godot;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// When played, steals one randomly chosen counter stack from the opposing side per copy and
/// recreates it on the owner's side. It stops early once the opponent has no counters.
/// </summary>
public class StickerEffect_TreasureMap : StickerEffectResource, IResolvable
{
    public override string GetDescription(int quantity)
    {
        if (quantity <= 1)
        {
            return Utu.Tr("STICKER_TREASUREMAP", 1);

        }
        return Utu.Tr("STICKER_TREASUREMAP_PLURAL", quantity);
        

  
    }

    public override string[] GetKeywords(int quantity)
	{
		return new string[] {"counters"};
	}

	public IEnumerator Resolve(Game game, bool isPlayer, int quantity, Card card)
	{
		// Counters are taken from the side opposite the owner.
		var from = isPlayer ? Counter.AreaFlags.Opponent : Counter.AreaFlags.Player;
        var to = isPlayer ? Counter.Area.Player : Counter.Area.Opponent;
        var source = isPlayer ? Game.Source.Player : Game.Source.Opponent;
        for (int i = 0; i < quantity; i++)
        {
            // Re-read on each pass, so each pick sees the counters left after the previous steal.
            var counters = game.GetCounters(from);
            if(counters.Count <= 0)
            {
                yield break;
            }

            // Picks an index from 0 to Count − 1.
            int random = RunInfo.RNG.RandiRange(0, counters.Count - 1);
            var counter = counters[random];
            // The stack's size is recorded before removal, and the new counter is created for the
            // owner's area first.
            var counterQuantity = counter.CounterResource.Quantity;
            var newCounter = counter.CounterResource.CreateNew(to);
            yield return game.AddCounters(counter.CounterResource, -counterQuantity, source, false);
            if (counter.CounterResource is DandelionCounter
                || counter.CounterResource is RoseCounter
                || counter.CounterResource is TulipCounter
                || counter.CounterResource is MarigoldCounter)
            {
                // Flower counters also go through RemoveFlower with their Id and area.
                yield return game.RemoveFlower(counter.Id, counter.CounterResource.Area, 0, Counter.FlowerRemoveType.Removed);
            }
            // The owner gains only what actually left the stack. If 5 were recorded and 0 remain,
            // 5 are gained; if 1 remains, only 4 are gained.
            var quantityToGain = counterQuantity - counter.CounterResource.Quantity;
            yield return game.AddCounters(newCounter, quantityToGain, source, true);
        }
	}
}
