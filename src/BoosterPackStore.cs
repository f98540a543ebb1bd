/*
 * Runs a shop event that offers booster packs from a reward pool, one pack per container slot.
 * InitializeEvent draws the requested number of rewards, sorts them by ascending weight and builds
 * a clickable pack in each slot in that order. A purchase checks and spends coins, uses up one of
 * the pack's quantity, and runs a coroutine that shows RewardOverlay while the reward is granted.
 * NoThanks raises EventCompleted to end the event.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class BoosterPackStore : Control, IEvent, IView
{
    [Export] public Godot.Collections.Array<Control> BoosterPackContainers;
    [Export] public TextureButton NoThanks;
    [Export] public RewardOverlay RewardOverlay;

    private bool _showingRewards = false;

    public event Action EventCompleted;
    public void InitializeEvent(string poolId, string[] parameters)
    {
        // parameters[0] holds the number of packs; int.Parse throws on non-numeric text. There
        // must be at least this many containers, because reward i goes into container i.
        int rewardCount = int.Parse(parameters[0]);

        Pool<RewardPoolRepository.RewardPoolRepositoryEntry> repository = GameDb.RewardPoolRepository.GetRewardPool(poolId);
        List<RewardPoolRepository.RewardPoolRepositoryEntry> rewards = new();

        for (int i = 0; i < rewardCount; i++)
        {
            // If any draw fails, the whole initialization stops with an exception.
            if (!repository.TryGetRandom(null, null, out var reward))
            {
                throw new Exception("Failed to get reward");
            }
            rewards.Add(reward);
        }

        // Weights 5, 1, 3 would fill containers 0, 1, 2 with weights 1, 3, 5.
        rewards = rewards.OrderBy(e => e.Weight).ToList<RewardPoolRepository.RewardPoolRepositoryEntry>();

        for(int i = 0; i < rewards.Count; i++)
        {
            CreateBoosterPackOption(rewards[i], i);
        }

        NoThanks.Pressed += OnNoThanks;
    }

    private void OnNoThanks()
    {
        this.EventCompleted?.Invoke();
    }

    private void CreateBoosterPackOption(RewardPoolRepository.RewardPoolRepositoryEntry reward, int containerIndex)
    {
        Control containerToAddTo = BoosterPackContainers[containerIndex];

        // Detaches any existing children so the slot holds only the new pack.
        while (containerToAddTo.GetChildCount() > 0) //Removes children 
        {
            containerToAddTo.RemoveChild(containerToAddTo.GetChild(0));
        }

        BoosterPack boosterPack = GameDb.BoosterPackRepository.CreateBoosterPack(reward.RewardId, true, true);

        AddHoverAnimation hoverAnimation = new AddHoverAnimation();
        hoverAnimation.Initialize(boosterPack, boosterPack, new Vector2(1.05f, 1.05f));
        // Ignoring the mouse keeps the animation node from taking hover and clicks meant for the
        // pack.
        hoverAnimation.MouseFilter = Control.MouseFilterEnum.Ignore;
        boosterPack.AddChild(hoverAnimation);

        // The lambda captures this pack's own reward entry, so each pack grants the reward it was
        // built from.
        boosterPack.Pressed += (BoosterPack pack) => OnPressedBoosterPack(pack, reward);

        containerToAddTo.AddChild(boosterPack);
    }

    private void OnPressedBoosterPack(BoosterPack pack, RewardPoolRepository.RewardPoolRepositoryEntry reward)
    {
        // A price equal to the current coin total still goes through.
        if(pack.Price > RunInfo.Coins)
        {
            GD.PrintErr("Not enough coins");
            MessageCard.Instance.ShowMessage(Utu.Tr("MESSAGECARD_NOTENOUGHCOIN"));
            return;
        }

        _showingRewards = true;
        RunInfo.Coins -= pack.Price;

        // A pack with Limit 2 can be bought twice; after the second purchase it is removed.
        pack.Quantity -= 1;
        if(pack.Quantity <= 0)
        {
            // Detaching first removes the pack from its container right away; QueueFree releases
            // it later.
            pack.GetParent().RemoveChild(pack);
            pack.QueueFree();
        }

        CoroutineRunner.Run(Routine());

        System.Collections.IEnumerator Routine()
        {
            RewardOverlay.Visible = true;

            // The overlay is hidden again only once the GainRewards enumerator has finished.
            yield return RewardOverlay.GainRewards(reward);

            RewardOverlay.Visible = false;
            _showingRewards = false;
        }
    }
}
