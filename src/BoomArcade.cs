/*
 * Runs a claw-machine reward event. InitializeEvent reads three parameters (reward count, cost per
 * grab, per-item chance in percent), fills ItemContainers with random unlocked rewards from a
 * pool, and wires the buy and exit buttons. Each buy deducts coins and sets _isClawing to lock
 * both buttons, then rolls against the combined chance of the filled, visible containers. A win
 * hides one of those containers and records its item id in RunInfo.SelectedItemIds.
 */
using Godot;
using Godot.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using static RewardPoolRepository;

public partial class BoomArcade : Control, IEvent, IView
{
	[Export]
	public Array<Control> ItemContainers;
	[Export]
	public Button BuyButton;
	[Export]
	public Button Exit;
	int _whatIsTheCost;
	bool _isClawing;
	int _whatIsTheChancePerItem0100;

	public event Action EventCompleted;


	public void InitializeEvent(string poolId, string[] parameters)
	{
		CoroutineRunner.Run(RunEvent(poolId, parameters));

		UpdateButtons();
		BuyButton.Pressed += OnBuy;
		Exit.Pressed += OnExit;
	}

	void OnExit()
	{
		EventCompleted?.Invoke();
	}

	void OnBuy()
	{
		RunInfo.Coins -= _whatIsTheCost;
		_isClawing = true;
		UpdateButtons();
		CoroutineRunner.Run(StartGame());
	}

	System.Collections.IEnumerator StartGame()
	{
		var rewardContainers = ItemContainers.Where(ic => ic.Visible && ic.GetChildCount() > 0).ToArray();
		// Chance grows with the rewards left: 3 containers at 20 gives 60, so a roll of 1–60 wins
		// and 61–100 loses. With no containers it is 0, so the roll always loses.
		var maxChance = rewardContainers.Length * _whatIsTheChancePerItem0100;
		var chance = RunInfo.RNG.RandiRange(1, 100);
		if (maxChance < chance)
		{
			_isClawing = false;
			UpdateButtons();
			yield break;
		}

		var itemDex = RunInfo.RNG.RandiRange(0, rewardContainers.Length - 1);

		var chosenRewardContainer = rewardContainers[itemDex];
		var item = chosenRewardContainer.GetChild<Item>(0);
		// Hiding the container drops it from later grabs, lowering the next maxChance.
		chosenRewardContainer.Visible = false;
		RunInfo.SelectedItemIds.Add(item.ItemId);

		_isClawing = false;
		UpdateButtons();


	}

	void UpdateButtons()
	{
		// Buy stays off while a grab runs or coins are below the cost.
		BuyButton.Disabled = RunInfo.Coins < _whatIsTheCost || _isClawing;
		BuyButton.Text = $"TRY GRAB ({_whatIsTheCost})";
		Exit.Disabled = _isClawing;
	}

	System.Collections.IEnumerator RunEvent(string poolId, string[] parameters)
	{
		// Expects at least three numeric parameters, in this order.
		var numberOfRewards = int.Parse(parameters[0]);
		_whatIsTheCost = int.Parse(parameters[1]);
		_whatIsTheChancePerItem0100 = int.Parse(parameters[2]);


		var itemPool = GameDb.RewardPoolRepository.GetRewardPool(poolId);

		var hashSet = new HashSet<string>();
		var rewards = itemPool.GetUnlocked().ToList();
		for (int i = 0; i < numberOfRewards; i++)
		{
			var reward = GetUniqueReward();
			if (reward == null) { break; }
			// Containers are filled by index, so numberOfRewards must not exceed
			// ItemContainers.Count.
			var itemContainer = ItemContainers[i];
			SetRewardObject(reward.RewardId, itemContainer);
		}

		yield break;

		// Draws without replacement and skips ids already taken. Returns null once the list
		// empties. Non-item rewards are logged but still returned.
		RewardPoolRepositoryEntry GetUniqueReward()
		{
			if (!rewards.Any()) { return null; }
			do
			{
				var rewardDex = RunInfo.RNG.RandiRange(0, rewards.Count - 1);
				var selectedReward = rewards[rewardDex];
				rewards.RemoveAt(rewardDex);
				if (!hashSet.Add(selectedReward.Id))
				{
					GD.Print("Failed to get unique (BoomArcade)");
					selectedReward = null;
				}
				if (selectedReward == null && rewards.Any()) { continue; }

				if (selectedReward == null)
					GD.PrintErr($"Failed to get unique reward from reward pool ('{poolId}')");
				else if (selectedReward.RewardTypeId != RewardTypes.Item)
					GD.PrintErr($"Pool ('{poolId}') has unexpected item type ('{selectedReward.RewardTypeId}'). Expecting items only.");

				return selectedReward;
			} while (true);
		}
	}


	void SetRewardObject(string itemId, Control container)
	{
		if (container.GetChildCount() > 0)
		{
			// Clearing the old child keeps the new item at index 0, which StartGame reads.
			container.RemoveChild(container.GetChild(0));
		}

		var item = GameDb.ItemsRepository.CreateItem(itemId);
		container.AddChild(item);

		var texture = item.Texture;
		if (texture == null || texture.Texture == null) { return; }

		// Anchors collapse to the top-left after the preset, so the item takes its texture's size.
		item.SetAnchorsPreset(Control.LayoutPreset.FullRect);
		item.AnchorBottom = 0;
		item.AnchorTop = 0;
		item.AnchorLeft = 0;
		item.AnchorRight = 0;
		item.CustomMinimumSize = item.Texture.Texture.GetSize();
		item.Size = item.CustomMinimumSize;


	}
}
