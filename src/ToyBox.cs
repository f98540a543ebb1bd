/*
 * Offers up to three random rewards from a pool as clickable items and completes the event when
 * the player picks one or skips. InitializeEvent draws the rewards and gives each one's node a
 * hover animation and a click proxy. A left click goes to OnSelected, where _selected lets only
 * one pick through and also blocks skipping. With four or more items already held, an ItemPopUp
 * decides whether the new item is taken. Otherwise the reward overlay plays the gain. Either path
 * ends by raising EventCompleted.
 */
using Godot;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class ToyBox : Control, IEvent, IView
{
    [Export] private Godot.Collections.Array<Control> _itemContainers;
    [Export] private BaseButton _skipButton;
    [Export] private TopBar _topBar;
    [Export] private RewardOverlay _rewardOverlay;

    private bool _hasInput;
    private bool _selected;

    public event Action EventCompleted;

    public void InitializeEvent(string poolId, string[] parameters)
    {
        _skipButton.Pressed += OnSkipped;

        // At most three items come back, and each uses the container at the same index, so
        // _itemContainers needs at least that many entries.
        var items = GetRandomItems(poolId).ToList();

        int index = 0;
        foreach (var item in items)
        {
            var container = _itemContainers[index];
            container.Scale = Vector2.One;

            var itemInstance = GameDb.ItemsRepository.CreateItem(item.RewardId);
            container.AddChild(itemInstance);

            var hoverAnimation = new AddHoverAnimation();
            hoverAnimation.Initialize(itemInstance, itemInstance, new Vector2(1.05f, 1.05f));
            hoverAnimation.MouseFilter = MouseFilterEnum.Ignore;
            itemInstance.AddChild(hoverAnimation);

            // The proxy is connected to the item's gui_input signal and captures this loop's item,
            // so a left press selects the matching reward.
            var proxy = new RewardScreen.ProxyAction((InputEvent @event) =>
            {
                if (@event is InputEventMouseButton { Pressed: true, ButtonIndex: MouseButton.Left })
                {
                    OnSelected(item);
                }
            }, itemInstance);

            itemInstance.Connect("gui_input", new Callable(proxy, "Invoke"));
            itemInstance.MouseFilter = MouseFilterEnum.Stop;

            itemInstance.AddChild(proxy);

            var normalMask = new Control();
            normalMask.MouseFilter = MouseFilterEnum.Ignore;
            itemInstance.AddChild(normalMask);
            index++;
        }
    }

    public override void _Input(InputEvent @event)
    {
        if (@event is InputEventMouseButton { Pressed: true, ButtonIndex: MouseButton.Left }
            && !PauseMenu.IsPauseMenuOpen)
        {
            _hasInput = true;
        }
    }

    private void OnSkipped()
    {
        // Once a reward is picked, skip is ignored so the event cannot complete twice.
        if (_selected)
        {
            return;
        }

        EventCompleted?.Invoke();
    }

    private void OnSelected(RewardPoolRepository.RewardPoolRepositoryEntry reward)
    {
        if (_selected)
        {
            GD.PrintErr("User has already selected a reward");
            return;
        }

        _selected = true;

        // When four or more items are already held, the pop-up handles the new item instead of
        // granting it directly.
        if (RunInfo.SelectedItemIds.Count >= 4)
        {
            var itemPopUpScene = GD.Load<PackedScene>("res://Core/ItemPopUp/ItemPopUp.tscn");
            var popUp = itemPopUpScene.Instantiate<ItemPopUp>();
            popUp.Initialize(reward.RewardId, true);
            // This handler is subscribed before the removal handler below, so it decides the
            // outcome first. Picking the new item shows the reward, and declining completes at
            // once.
            popUp.EventCompleted += (pickedNew, oldItemId, newItemId) =>
            {
                if (pickedNew)
                {
                    CoroutineRunner.Run(ShowReward(reward));
                    return;
                }

                EventCompleted?.Invoke();
            };
            AddChild(popUp);
            popUp.EventCompleted += (_, _, _) =>
            {
                popUp.GetParent().RemoveChild(popUp);
                popUp.QueueFree();
            };

            return;
        }

        CoroutineRunner.Run(ShowReward(reward));
    }

    private IEnumerator ShowReward(RewardPoolRepository.RewardPoolRepositoryEntry reward)
    {
        _rewardOverlay.Visible = true;
        yield return _rewardOverlay.GainRewards(reward);
        _rewardOverlay.Visible = false;
        EventCompleted?.Invoke();
    }

    private IEnumerable<RewardPoolRepository.RewardPoolRepositoryEntry> GetRandomItems(string poolId)
    {
        var rewardIds = new List<RewardPoolRepository.RewardPoolRepositoryEntry>();
        // Seeded with held item ids in "id-Item" form and passed as the exclusion list. Because
        // Add returns false on a repeat, no reward is offered twice.
        var ids = new HashSet<string>();

        foreach (var id in RunInfo.SelectedItemIds)
        {
            ids.Add($"{id}-{RewardTypes.Item}");
        }

        var pool = GameDb.RewardPoolRepository.GetRewardPool(poolId);

        // Stops at three rewards or when the pool yields no more, so an exhausted pool gives
        // fewer.
        while (rewardIds.Count < 3 &&
               pool.TryGetRandom(null, ids.ToArray(), out var item))
        {
            if (ids.Add(item.Id))
            {
                rewardIds.Add(item);
            }
        }

        return rewardIds;
    }
}
