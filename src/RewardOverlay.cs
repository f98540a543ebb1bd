/*
 * Runs the reward screen as coroutines. ChooseRewards lays out several offers, waits for a left
 * click on one and hands it to GainRewards, which shows one reward, waits for a click, animates it
 * toward the top bar and passes it to GiveReward to update RunInfo. A booster pack is handled
 * inside GainRewards: its stickers are drawn up front, scattered with a point sampler, and then
 * each is gained in turn by the same path. _Input only raises the shared _hasInput flag, which
 * WaitForInput clears and polls, and every reward node built by InstantiateRewardObject joins
 * _hoverables so _Process can ease its scale and tilt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Godot;

[Tool]
public partial class RewardOverlay : Control
{
    [Export] Control ChooseRewardView;
    [Export] Control GainRewardView;
    [Export] Control BoosterRewardView;
    [Export] CenterContainer GainedRewardContainer;
    [Export] CenterContainer BoosterPackRewardContainer;
    [Export] Control BoosterPackRewardStickersContainer;
    /// <summary>
    /// Cell counts along X and Y of the grid that _Ready gives the point sampler, laid over the
    /// booster sticker container's size.
    /// </summary>
    [Export] int BoosterPackStickerRewardGridSizeX = 20;
    [Export] int BoosterPackStickerRewardGridSizeY = 20;

    /// <summary>
    /// Indexed by offer slot: ChooseRewards puts its Nth reward in ChooseRewardContainers[N] and
    /// that reward's tooltip in TooltipContainers[N], so both arrays need at least as many entries
    /// as rewards offered.
    /// </summary>
    [Export] CenterContainer[] ChooseRewardContainers;
    [Export] Control[] TooltipContainers;
    /// <summary>
    /// SetText writes the same text to every label here.
    /// </summary>
    [Export] Label[] RewardLabels;

    [Export] AnimationPlayer AnimationPlayer;
    [Export] TreasureChest TreasureChest;

    /// <summary>
    /// Clip names played on AnimationPlayer; only the ChooseReward and BoosterPack clips are played
    /// by name, while the GainedReward and StickerUpgrade sets are routed through the three fields
    /// below.
    /// </summary>
    StringName GainedRewardAppearAnimation = "GainedReward_Appear_Animation";
    StringName GainedRewardIdleAnimation = "GainedReward_Idle_Animation";
    StringName GainedRewardPressAnimation = "GainedReward_Press_Animation";
    StringName ChooseRewardPressAnimation = "ChooseReward_Press_Animation";
    StringName ChooseRewardAppearAnimation = "ChooseReward_Appear_Animation";
    StringName ChooseRewardIdleAnimation = "ChooseReward_Idle_Animation";
    StringName BoosterPackAppearAnimation = "BoosterPackReward_Appear_Animation";
    StringName BoosterPackIdleAnimation = "BoosterPackReward_Idle_Animation";
    StringName BoosterPackPressAnimation = "BoosterPackReward_Press_Animation";
    StringName StickerUpgradeFailAppearAnimation = "StickerUpgrade_Fail_Appear_Animation";
    StringName StickerUpgradeFailIdleAnimation = "StickerUpgrade_Fail_Idle_Animation";
    StringName StickerUpgradeFailPressAnimation = "StickerUpgrade_Fail_Press_Animation";
    StringName StickerUpgradeSuccessAppearAnimation = "StickerUpgrade_Success_Appear_Animation";
    StringName StickerUpgradeSuccessIdleAnimation = "StickerUpgrade_Success_Idle_Animation";
    StringName StickerUpgradeSuccessPressAnimation = "StickerUpgrade_Success_Press_Animation";

    /// <summary>
    /// Appear, idle and press clips used by GainRewards and GainedRewardPress; they start as the
    /// gained-reward set and SetAnimationsForStickerUpgrade swaps them.
    /// </summary>
    StringName _appearAnimation = "GainedReward_Appear_Animation";
    StringName _idleAnimation = "GainedReward_Idle_Animation";
    StringName _pressAnimation = "GainedReward_Press_Animation";

    /// <summary>
    /// Set by _Input on a left press and consumed by WaitForInput, which resets it before and after
    /// waiting.
    /// </summary>
    bool _hasInput;

    /// <summary>
    /// Reward nodes that _Process eases toward a hovered or resting pose each frame; freed nodes
    /// are pruned there.
    /// </summary>
    List<IHoverable> _hoverables;
    /// <summary>
    /// Last coin node built by InstantiateRewardObject, kept so GainRewards can raise its shown
    /// amount when treasure coins are pending.
    /// </summary>
    Coin _coinInstance;
    /// <summary>
    /// Supplies the scatter positions for booster pack stickers; only _Ready creates and sizes it,
    /// so the booster path depends on _Ready having run.
    /// </summary>
    FavPointRandomPointSampler _pointSampler;

    public override void _Ready()
    {
        if (_pointSampler is null)
        {
            _pointSampler = new FavPointRandomPointSampler();
        }
        // Sized from the sticker container's size at _Ready time, so later resizing of that
        // container is not reflected in the sampled points.
        _pointSampler.Init(BoosterPackRewardStickersContainer.Size, new Vector2I(BoosterPackStickerRewardGridSizeX, BoosterPackStickerRewardGridSizeY), 0.3);
        if (_hoverables is null)
        {
            _hoverables = new List<IHoverable>();
        }
        // Drops hover targets from any earlier run of the screen.
        _hoverables.Clear();
    }

    public override void _Input(InputEvent @event)
    {
        // Only a fresh left-button press counts; releases, other buttons and clicks while the
        // pause menu is open leave the flag unchanged, and the event is not marked handled here.
        if (@event is InputEventMouseButton mb && mb.Pressed && mb.ButtonIndex == MouseButton.Left && !PauseMenu.IsPauseMenuOpen)
        {
            _hasInput = true;
        }
    }

    public override void _Process(double delta)
    {
        // Frame-rate independent smoothing factor: at 60 fps delta is about 0.0167, exp(-0.333) is
        // about 0.717, so each frame closes about 28% of the remaining gap.
        float weight = Mathf.Clamp(1f - Mathf.Exp(-20f * (float)delta), 0f, 1f);

        var scaleMultiplier = Vector2.One;

        // Also created in _Ready; this keeps _Process from failing if it runs first.
        if (_hoverables is null)
        {
            _hoverables = new List<IHoverable>();
        }
        // Walks backwards so removing an entry does not shift the ones still to visit.
        for (int i = _hoverables.Count - 1; i >= 0; i--)
        {
            var hoverable = _hoverables[i];
            // Nodes freed elsewhere, for example when a container is cleared, drop out of the list
            // here.
            if (!IsInstanceValid(hoverable as GodotObject))
            {
                _hoverables.Remove(hoverable);
                continue;
            }

            // Scale and rotation are Control properties, so any hoverable that is not a Control
            // stops processing with an exception.
            if (hoverable is not Control control)
            {
                throw new Exception("unexpected type");
            }

            // Hovered nodes head for 1.05 scale and a 5 degree tilt (about 0.087 radians); others
            // settle back to scale 1 and no tilt.
            var scale = hoverable.IsHovered ? scaleMultiplier * 1.05f : scaleMultiplier;
            var rotation = hoverable.IsHovered ? 0f + Mathf.DegToRad(5f) : 0f;

            control.Scale = control.Scale.Lerp(scale, weight);
            // LerpAngle blends along the shorter way around the circle.
            control.Rotation = Mathf.LerpAngle(control.Rotation, rotation, weight);
        }
    }

    /// <summary>
    /// The chosen clips stay in effect for every later GainRewards call until this is called again.
    /// </summary>
    public void SetAnimationsForStickerUpgrade(bool success)
    {
        if (success)
        {
            _appearAnimation = StickerUpgradeSuccessAppearAnimation;
            _idleAnimation = StickerUpgradeSuccessIdleAnimation;
            _pressAnimation = StickerUpgradeSuccessPressAnimation;
        }
        else
        {
            _appearAnimation = StickerUpgradeFailAppearAnimation;
            _idleAnimation = StickerUpgradeFailIdleAnimation;
            _pressAnimation = StickerUpgradeFailPressAnimation;
        }
    }

    /// <summary>
    /// Each offer is built with a click handler that records the first left press; the coroutine
    /// then waits for that choice, plays the choose press clip and gains the selected reward with
    /// the sticker effect rolled for it here.
    /// </summary>
    public IEnumerator ChooseRewards(IEnumerable<RewardPoolRepository.RewardPoolRepositoryEntry> rewards)
    {
        GainRewardView.Visible = true;
        ChooseRewardView.Visible = false;
        GainRewardView.Visible = false;
        BoosterRewardView.Visible = false;

        // Tooltips from earlier offers are hidden before new ones are added.
        foreach (var control in TooltipContainers)
        {
            control.Visible = false;
        }

        // Empties every offer slot and hides its parent; InstantiateRewardObject shows the parent
        // again only for slots that receive a reward, so unused slots stay hidden.
        foreach (var container in ChooseRewardContainers)
        {
            for (int i = container.GetChildCount() - 1; i >= 0; i--)
            {
                var child = container.GetChild(i);
                container.RemoveChild(child);
                child.QueueFree();
            }
            container.GetParent<Control>().Visible = false;
        }

        RewardPoolRepository.RewardPoolRepositoryEntry selectedReward = null;
        Sticker.Effect selectedStickerEffect = Sticker.Effect.None;

        // Slot index for the next reward; an extra reward beyond the slot count throws
        // IndexOutOfRangeException.
        int i2 = 0;
        foreach (var reward in rewards)
        {
            // Rolled once per offer and captured, so the effect shown in the tooltip is the one
            // granted on selection.
            var stickerEffect = reward.RollStickerEffect();

            InstantiateRewardObject(reward, ChooseRewardContainers[i2], TooltipContainers[i2], stickerEffect, true, (@event) =>
            {
                // The first valid click wins; later clicks on any offer are ignored once a reward
                // is recorded.
                if (selectedReward is not null)
                {
                    return;
                }

                if (@event is not InputEventMouseButton mb || !mb.Pressed || mb.ButtonIndex != MouseButton.Left)
                {
                    return;
                }
                GD.Print("Selected " + reward.RewardTypeId + " " + reward.RewardId);
                selectedReward = reward;
                selectedStickerEffect = stickerEffect;
            });
            i2++;
        }

        // Each InstantiateRewardObject call sets the label to its reward type, so the text is
        // cleared once all offers exist.
        SetText(string.Empty);
        ChooseRewardView.Visible = true;
        yield return PlayAnimation(ChooseRewardAppearAnimation);

        AnimationPlayer.Play(ChooseRewardIdleAnimation);

        // Polls each frame until a click handler records a choice.
        while (selectedReward is null)
        {
            yield return null;
        }

        yield return ChooseRewardPress();

        // The chosen reward's rolled effect is passed on, so it is not rolled again.
        yield return GainRewards(selectedReward, TooltipContainers[0], selectedStickerEffect);
    }

    /// <summary>
    /// Gains each reward in order; each finishes, including its click and animation, before the
    /// next starts.
    /// </summary>
    public IEnumerator GainRewards(IEnumerable<RewardPoolRepository.RewardPoolRepositoryEntry> rewards)
    {
        GainRewardView.Visible = true;
        ChooseRewardView.Visible = false;
        BoosterRewardView.Visible = false;

        foreach (var reward in rewards)
        {
            yield return GainRewards(reward);
        }
    }

    /// <summary>
    /// Applies a reward to RunInfo; for items it may yield while the player settles a full item bar
    /// in a popup.
    /// </summary>
    IEnumerator GiveReward(string rewardId, string rewardTypeId, Sticker.Effect stickerEffect)
    {
        GD.Print("Giving reward: " + rewardTypeId + " " + rewardId);
        if (rewardTypeId == RewardTypes.Sticker)
        {
            RunInfo.StickerBook.AddSticker(rewardId, stickerEffect);
        }
        else if (rewardTypeId == RewardTypes.Coin)
        {
            // int.Parse throws on text that is not a number; GainRewards skips coin rewards that
            // do not parse to a positive amount before reaching this.
            RunInfo.Coins += int.Parse(rewardId);
            // Pending treasure coins are banked together with the reward and reset, matching the
            // total GainRewards showed on the coin earlier.
            if (RunInfo.TreasureCoins > 0)
            {
                RunInfo.Coins += RunInfo.TreasureCoins;
                RunInfo.TreasureCoins = 0;
            }
        }
        else if (rewardTypeId == RewardTypes.Item)
        {
            // With four or more items held, a popup lets the player decide; the first handler
            // records the decision and adds the new item only when it was picked, the second
            // detaches and frees the popup.
            if (RunInfo.SelectedItemIds.Count >= 4)
            {
                bool decisionMade = false;
                var popup = GD.Load<PackedScene>("res://Core/ItemPopUp/ItemPopUp.tscn");
                var instance = popup.Instantiate<ItemPopUp>();
                instance.Initialize(rewardId, true);
                instance.EventCompleted += (pickedNew, oldItemId, newItemId) =>
                {
                    decisionMade = true;
                    if (pickedNew)
                    {
                        RunInfo.SelectedItemIds.Add(rewardId);
                    }
                };
                AddChild(instance);
                instance.EventCompleted += (_, _, _) =>
                {
                    instance.GetParent().RemoveChild(instance);
                    instance.QueueFree();
                };

                // Holds the reward sequence until the popup reports a decision.
                while (!decisionMade)
                {
                    yield return null;
                }
            }
            else
            {
                RunInfo.SelectedItemIds.Add(rewardId);
                // Direct adds notify the whole scene tree that items changed.
                GetTree().Root.PropagateNotification(UtuNotifications.ItemsChanged);
            }
        }
        else
        {
            throw new NotImplementedException("Not implemented reward type for reward screen: " + rewardTypeId);
        }
    }

    /// <summary>
    /// Uses the first tooltip slot and rolls a sticker effect only for sticker rewards; other types
    /// get Effect.None.
    /// </summary>
    public IEnumerator GainRewards(RewardPoolRepository.RewardPoolRepositoryEntry reward)
    {
        return GainRewards(
            reward,
            TooltipContainers[0],
            reward.RewardTypeId == RewardTypes.Sticker
                ? reward.RollStickerEffect()
                : Sticker.Effect.None,
            true);
    }

    public IEnumerator GainRewards(
            RewardPoolRepository.RewardPoolRepositoryEntry reward,
            Sticker.Effect stickerEffect,
            bool addRewardToPlayer = true)
    {
        yield return GainRewards(
            reward.RewardId,
            reward.RewardTypeId,
            TooltipContainers[0],
            stickerEffect,
            addRewardToPlayer);
    }

    public IEnumerator GainRewards(
            RewardPoolRepository.RewardPoolRepositoryEntry reward,
            Control tooltipContainer,
            Sticker.Effect stickerEffect,
            bool addRewardToPlayer = true)
    {
        yield return GainRewards(
            reward.RewardId,
            reward.RewardTypeId,
            tooltipContainer,
            stickerEffect,
            addRewardToPlayer);
    }

    public IEnumerator GainRewards(
            string rewardId,
            string rewardTypeId,
            Sticker.Effect stickerEffect,
            bool addRewardToPlayer = true)
    {
        return GainRewards(
            rewardId,
            rewardTypeId,
            TooltipContainers[0],
            stickerEffect,
            addRewardToPlayer);
    }

    /// <summary>
    /// Shows one reward, waits for a click, animates it and finally grants it when
    /// addRewardToPlayer is true; a booster pack instead reveals its stickers and gains each of
    /// them in turn.
    /// </summary>
    public IEnumerator GainRewards(
            string rewardId,
            string rewardTypeId,
            Control tooltipContainer,
            Sticker.Effect stickerEffect,
            bool addRewardToPlayer = true)
    {
        // A coin reward of "0", a negative number or non-numeric text is skipped entirely: nothing
        // is shown and nothing is given.
        if (rewardTypeId == RewardTypes.Coin && (!int.TryParse(rewardId, out int coinAmount) || coinAmount <= 0))
        {
            yield break; // Hide nothing rewards
        }

        // The shown reward starts collapsed to zero scale before the appear clip plays.
        GainedRewardContainer.Scale = Vector2.Zero;
        GainRewardView.Visible = true;
        ChooseRewardView.Visible = false;
        BoosterRewardView.Visible = false;
        tooltipContainer.Visible = false;

        for (int i = GainedRewardContainer.GetChildCount() - 1; i >= 0; i--)
        {
            var child = GainedRewardContainer.GetChild(i);
            GainedRewardContainer.RemoveChild(child);
            child.QueueFree();
        }

        foreach (var control in TooltipContainers)
        {
            control.Visible = false;
        }

        // No tooltip, highlight or click handler here: the click that continues comes through
        // _Input and WaitForInput.
        InstantiateRewardObject(
            rewardId,
            rewardTypeId,
            GainedRewardContainer,
            tooltipContainer: null,
            stickerEffect: stickerEffect,
            hoverHighlight: false,
            onInput: null);

        yield return PlayAnimation(_appearAnimation);
        AnimationPlayer.Play(_idleAnimation);

        // Items run two tutorial events until the first checkpoint is completed; Running is forced
        // on for them and then restored to its previous value.
        if (rewardTypeId == RewardTypes.Item && !TutorialRunner.HasCompletedCheckpoint("Toys-1"))
        {
            bool wasRunning = TutorialRunner.Running;
            TutorialRunner.Running = true;
            yield return TutorialRunner.TryRunOutsideEvent("Toys-1", this, null);
            yield return TutorialRunner.TryRunOutsideEvent("Toys-2", this, null);
            TutorialRunner.Running = wasRunning;
        }

        if (rewardTypeId == RewardTypes.BoosterPack)
        {
            for (int i = BoosterPackRewardContainer.GetChildCount() - 1; i >= 0; i--)
            {
                var child = BoosterPackRewardContainer.GetChild(i);
                BoosterPackRewardContainer.RemoveChild(child);
                child.QueueFree();
            }

            for (int i = BoosterPackRewardStickersContainer.GetChildCount() - 1; i >= 0; i--)
            {
                var child = BoosterPackRewardStickersContainer.GetChild(i);
                BoosterPackRewardStickersContainer.RemoveChild(child);
                child.QueueFree();
            }

            // The pack is also built in the booster view container so it shows behind the stickers
            // once that view is revealed.
            InstantiateRewardObject(
                rewardId,
                rewardTypeId,
                BoosterPackRewardContainer,
                TooltipContainers[0],
                stickerEffect: stickerEffect,
                hoverHighlight: false,
                onInput: null);

            // Kept hidden until the player clicks the gained pack.
            BoosterRewardView.Visible = false;

            var boosterPack = GameDb.BoosterPackRepository.GetBoosterPack(rewardId);
            var pool = GameDb.RewardPoolRepository.GetRewardPool(boosterPack.RewardPoolId);
            var rewardsAndEffects = new List<(RewardPoolRepository.RewardPoolRepositoryEntry, Sticker.Effect)>();
            // All stickers are drawn before anything is revealed, so the list is fixed by the time
            // the player clicks.
            for (int i = 0; i < boosterPack.RewardCount; i++)
            {
                // Drawing from the pack's pool cannot fail silently; a failed draw throws.
                if (!pool.TryGetRandom(null, null, out var reward))
                {
                    throw new Exception("Failed to get reward");
                }

                Sticker.Effect specialEffect = Sticker.Effect.None;
                int rewardsLeft = boosterPack.RewardCount - i;
                // The last GuaranteedSpecialsCount draws get a special effect: with RewardCount 5
                // and 2 guaranteed, rewardsLeft is 5, 4, 3, 2, 1, so only the draws at i = 3 and i
                // = 4 qualify.
                if (boosterPack.GuaranteedSpecialsCount >= rewardsLeft)
                {
                    // RandiRange includes both ends, so a roll of 1 out of 1 to 10 gives Gold one
                    // time in ten; otherwise the special is Holographic.
                    specialEffect = RunInfo.RNG.RandiRange(1, 10) == 1 ? Sticker.Effect.Gold : Sticker.Effect.Holographic;
                }

                rewardsAndEffects.Add((reward, specialEffect));
            }

            foreach (var (reward, effect) in rewardsAndEffects)
            {
                var instance = Card.CachedStickerScene.Instantiate<Sticker>();
                instance.Initialize(reward.RewardId, effect);
                instance.IsOwnedByPlayer = true;
                instance.SetEditMode(false, false);
                BoosterPackRewardStickersContainer.AddChild(instance);
                // The sampled point is offset by half the sticker's size as read before it is
                // resized to its texture below.
                instance.Position = _pointSampler.GenerateNextPoint() + instance.Size / 2f;
                var size = instance.Texture.Texture.GetSize();
                instance.CustomMinimumSize = size;
                instance.Size = size;
                // Pivot at the centre so any scaling or rotation turns around the middle of the
                // texture.
                instance.PivotOffset = size / 2f;
            }

            // After the click the press clip plays before the booster view appears.
            yield return WaitForInput(GainedRewardPress);

            BoosterRewardView.Visible = true;
            GainRewardView.Visible = false;
            ChooseRewardView.Visible = false;
            yield return PlayAnimation(BoosterPackAppearAnimation);

            // Each sticker goes through the full gain path and is granted there; the pack itself
            // never reaches GiveReward because of the yield break below.
            foreach (var (reward, effect) in rewardsAndEffects)
            {
                yield return GainRewards(reward, TooltipContainers[0], effect);
            }
            yield break;
        }
        else
        {
            if (RunInfo.TreasureCoins > 0 && rewardTypeId == RewardTypes.Coin)
            {
                // The coin shown on screen is raised by the pending treasure coins; GiveReward
                // adds the same amount and zeroes it.
                yield return new WaitForSeconds(0.5f, true);
                _coinInstance.Initialize(_coinInstance.Amount + RunInfo.TreasureCoins);
                yield return TreasureChest.PlayAnimation();
            }

            // After the click, the press clip and the fly-to-top-bar animation are both handed to
            // CoroutineRunner.WaitAll.
            yield return WaitForInput(() => CoroutineRunner.WaitAll(GainedRewardPress(), AnimateRewardGain()));
        }

        if (addRewardToPlayer)
        {
            yield return GiveReward(rewardId, rewardTypeId, stickerEffect);
        }

        // The container was cleared and given only the reward node, so child 0 is that node;
        // booster packs return earlier and never reach the throwing branch.
        IEnumerator AnimateRewardGain()
        {
            var node = GainedRewardContainer.GetChild<Control>(0);
            if (rewardTypeId == RewardTypes.Sticker)
            {
                yield return TopBar.Instance.AnimateStickerGained(node, true);
            }
            else if (rewardTypeId == RewardTypes.Coin)
            {
                yield return TopBar.Instance.AnimateCoinsGained(node, true);
            }
            else if (rewardTypeId == RewardTypes.Item)
            {
                yield return TopBar.Instance.AnimateItemGained(node, true);
            }
            else
            {
                throw new NotImplementedException("Reward type: " + rewardTypeId + " is not yet implemented for TreasureHunt");
            }
        }
    }

    void InstantiateRewardObject(
            RewardPoolRepository.RewardPoolRepositoryEntry reward,
            Control targetContainer,
            Control tooltipContainer,
            Sticker.Effect stickerEffect,
            bool hoverHighlight = false,
            Action<InputEvent> onInput = null)
    {
        InstantiateRewardObject(
            reward.RewardId,
            reward.RewardTypeId,
            targetContainer,
            tooltipContainer,
            stickerEffect,
            hoverHighlight,
            onInput);
    }

    /// <summary>
    /// Replaces the target container's contents with one node for the reward, optionally with a
    /// hover highlight, a click handler and a tooltip, and registers the node in _hoverables.
    /// </summary>
    void InstantiateRewardObject(
            string rewardId,
            string rewardTypeId,
            Control targetContainer,
            Control tooltipContainer,
            Sticker.Effect stickerEffect,
            bool hoverHighlight = false,
            Action<InputEvent> onInput = null)
    {
        // Removed children are hidden at once because QueueFree only frees them at the end of the
        // frame.
        for (int i = targetContainer.GetChildCount() - 1; i >= 0; i--)
        {
            var child = targetContainer.GetChild(i);
            targetContainer.RemoveChild(child);
            if (child is Control canvasItem)
            {
                canvasItem.Visible = false;
            }

            child.QueueFree();
        }

        // The highlight stays hidden until the reward node raises its hover start event.
        Control highlightInstance = null;
        if (hoverHighlight)
        {
            var highlightScene = GD.Load<PackedScene>("res://Art/VFX/VFX_Reward_Highlight.tscn");
            highlightInstance = highlightScene.Instantiate<Control>();
            highlightInstance.Visible = false;
        }


        if (rewardTypeId == RewardTypes.Sticker)
        {
            SetText(Utu.Tr("menu.sticker"));
            var instance = Card.CachedStickerScene.Instantiate<Sticker>();

            if (hoverHighlight)
            {
                instance.EventHoverStart += () => highlightInstance.Visible = true;
                instance.EventHoverStop += () => highlightInstance.Visible = false;
            }

            instance.Initialize(rewardId, stickerEffect);
            instance.IsOwnedByPlayer = true;
            instance.SetEditMode(false, true);

            if (onInput is not null)
            {
                // The handler object is added as a child of the sticker, so it is freed with it;
                // Stop makes the texture receive the clicks.
                var proxyAction = new RewardScreen.ProxyAction(onInput, instance);
                instance.Texture.Connect(BaseButton.SignalName.GuiInput, new Callable(proxyAction, RewardScreen.ProxyAction.MethodName.Invoke));
                instance.Texture.MouseFilter = MouseFilterEnum.Stop;
                instance.AddChild(proxyAction);
            }

            // Added before the reward node so Godot draws the highlight behind it.
            if (hoverHighlight)
            {
                targetContainer.AddChild(highlightInstance);
            }

            targetContainer.AddChild(instance);
            // Shows the slot's parent again after ChooseRewards hid it.
            targetContainer.GetParent<Control>().Visible = true;

            var size = instance.Texture.Texture.GetSize();
            // Collapsing all anchors to the top left after the preset leaves the node at the fixed
            // size of its texture.
            instance.SetAnchorsPreset(LayoutPreset.FullRect);
            instance.AnchorBottom = 0;
            instance.AnchorTop = 0;
            instance.AnchorLeft = 0;
            instance.AnchorRight = 0;
            instance.CustomMinimumSize = size;
            instance.Size = size;
            // Pivot at the centre so the hover tilt and scale in _Process turn around the middle.
            instance.PivotOffset = size / 2f;

            if (tooltipContainer is not null)
            {
                // Both effect flags are passed to the count queries as 1 or 0, so a holographic
                // sticker counts one holo and no gold.
                var amount = instance.GetQuantity;
                var tooltip = GD.Load<PackedScene>("res://Core/Tooltip/Tooltip_Sticker_StickerEffect.tscn").Instantiate<Tooltip_Sticker_StickerEffect>();
                var data = new StickerTooltip.DataObject
                {
                    Label = instance.Resource.GetDescription(amount),
                    TypeLabel = instance.Resource.GetTypeLabel(amount),
                    StickerIcon = instance.Resource.GetStickerIconLabel(amount),
                    IsHolo = stickerEffect == Sticker.Effect.Holographic,
                    IsGold = stickerEffect == Sticker.Effect.Gold,
                    SubLabel = instance.Resource.GetCardSubDescription(amount),
                    SubLabelType = instance.Resource.GetSubLabelType(amount),
                    StickerLabel = instance.Resource.GetStickerLabel(amount),
                    StickerTypeLabel = instance.Resource.GetStickerTypeLabel(amount),
                    IsStickerHolo = instance.Resource.GetStickerHoloCount(amount, stickerEffect == Sticker.Effect.Holographic ? 1 : 0, stickerEffect == Sticker.Effect.Gold ? 1 : 0) > 0,
                    IsStickerGold = instance.Resource.GetStickerGoldCount(amount, stickerEffect == Sticker.Effect.Holographic ? 1 : 0, stickerEffect == Sticker.Effect.Gold ? 1 : 0) > 0,
                    StickerSubLabel = instance.Resource.GetStickerSubLabel(amount),
                    StickerSubLabelType = instance.Resource.GetStickerSubLabelType(amount),
                    Keywords = Array.Empty<string>(),
                    IsFree = instance.Resource.CandyCost <= 0,
                };
                tooltip.Initialize(
                    data.Label,
                    data.IsHolo,
                    data.IsGold,
                    data.TypeLabel,
                    data.SubLabel,
                    data.SubLabelType,
                    data.StickerIcon,
                    data.StickerLabel,
                    data.StickerTypeLabel,
                    data.IsStickerHolo,
                    data.IsStickerGold,
                    data.StickerSubLabel,
                    data.StickerSubLabelType,
                    data.IsFree);

                tooltipContainer.AddChild(tooltip);
                tooltip.Visible = true;
                tooltipContainer.Visible = true;
            }

            // Every reward node is registered even without a highlight, so _Process animates all
            // of them.
            _hoverables.Add(instance);
        }
        else if (rewardTypeId == RewardTypes.Coin)
        {
            var scene = GD.Load<PackedScene>("res://Art/UI/Coin.tscn");
            // Remembered for the treasure coin update in GainRewards.
            var instance = _coinInstance = scene.Instantiate<Coin>();
            if (hoverHighlight)
            {
                instance.EventHoverStart += () => highlightInstance.Visible = true;
                instance.EventHoverStop += () => highlightInstance.Visible = false;
            }

            if (onInput is not null)
            {
                var proxyAction = new RewardScreen.ProxyAction(onInput, instance);
                instance.Connect(BaseButton.SignalName.GuiInput, new Callable(proxyAction, RewardScreen.ProxyAction.MethodName.Invoke));
                instance.MouseFilter = MouseFilterEnum.Stop;
                instance.AddChild(proxyAction);
            }

            // The reward id is the coin amount as text; a non-numeric id throws here.
            var amount = int.Parse(rewardId);
            instance.Initialize(amount);
            if (hoverHighlight)
            {
                targetContainer.AddChild(highlightInstance);
            }
            targetContainer.AddChild(instance);
            targetContainer.GetParent<Control>().Visible = true;
            _hoverables.Add(instance);
            SetText(Utu.Tr("menu.candy_coins"));
        }
        else if (rewardTypeId == RewardTypes.BoosterPack)
        {
            // Booster packs and coins get no tooltip, even when a tooltip container is passed.
            var instance = GameDb.BoosterPackRepository.CreateBoosterPack(rewardId);
            if (hoverHighlight)
            {
                instance.EventHoverStart += () => highlightInstance.Visible = true;
                instance.EventHoverStop += () => highlightInstance.Visible = false;
            }
            if (onInput is not null)
            {
                var proxyAction = new RewardScreen.ProxyAction(onInput, instance);
                instance.Connect(BaseButton.SignalName.GuiInput, new Callable(proxyAction, RewardScreen.ProxyAction.MethodName.Invoke));
                instance.MouseFilter = MouseFilterEnum.Stop;
                instance.AddChild(proxyAction);
            }

            if (hoverHighlight)
            {
                targetContainer.AddChild(highlightInstance);
            }

            targetContainer.AddChild(instance);
            targetContainer.GetParent<Control>().Visible = true;
            _hoverables.Add(instance);
            SetText(Utu.Tr("menu.booster_pack"));
        }
        else if (rewardTypeId == RewardTypes.Item)
        {
            var instance = GameDb.ItemsRepository.CreateItem(rewardId);

            if (hoverHighlight)
            {
                instance.EventHoverStart += () => highlightInstance.Visible = true;
                instance.EventHoverStop += () => highlightInstance.Visible = false;
            }
            if (onInput is not null)
            {
                var proxyAction = new RewardScreen.ProxyAction(onInput, instance);
                instance.Connect(BaseButton.SignalName.GuiInput, new Callable(proxyAction, RewardScreen.ProxyAction.MethodName.Invoke));
                instance.MouseFilter = MouseFilterEnum.Stop;
                instance.AddChild(proxyAction);
            }

            if (hoverHighlight)
            {
                targetContainer.AddChild(highlightInstance);
            }

            targetContainer.AddChild(instance);
            targetContainer.GetParent<Control>().Visible = true;
            _hoverables.Add(instance);
            SetText(Utu.Tr("menu.item"));

            // Item tooltips carry no effect, so their holo and gold flags come only from the item
            // resource.
            if (tooltipContainer is not null)
            {
                var tooltip = GD.Load<PackedScene>("res://Core/Tooltip/Tooltip_Sticker_StickerEffect.tscn").Instantiate<Tooltip_Sticker_StickerEffect>();
                var data = new StickerTooltip.DataObject
                {
                    Label = instance.ItemResource.GetDescription(),
                    TypeLabel = instance.ItemResource.GetTypeLabel(),
                    StickerIcon = instance.ItemResource.GetStickerIconLabel(),
                    IsHolo = false,
                    IsGold = false,
                    SubLabel = instance.ItemResource.GetSubLabel(),
                    SubLabelType = instance.ItemResource.GetSubLabelType(),
                    StickerLabel = instance.ItemResource.GetStickerLabel(),
                    StickerTypeLabel = instance.ItemResource.GetStickerTypeLabel(),
                    IsStickerHolo = instance.ItemResource.GetStickerHoloCount() > 0,
                    IsStickerGold = instance.ItemResource.GetStickerGoldCount() > 0,
                    StickerSubLabel = instance.ItemResource.GetStickerSubLabel(),
                    StickerSubLabelType = instance.ItemResource.GetStickerSubLabelType(),
                    Keywords = Array.Empty<string>(),
                    IsFree = false,
                };

                tooltip.Initialize(
                    data.Label,
                    data.IsHolo,
                    data.IsGold,
                    data.TypeLabel,
                    data.SubLabel,
                    data.SubLabelType,
                    data.StickerIcon,
                    data.StickerLabel,
                    data.StickerTypeLabel,
                    data.IsStickerHolo,
                    data.IsStickerGold,
                    data.StickerSubLabel,
                    data.StickerSubLabelType,
                    data.IsFree);

                tooltipContainer.AddChild(tooltip);
                tooltipContainer.Visible = true;
            }
        }
        else
        {
            throw new NotImplementedException(rewardTypeId);
        }
    }

    IEnumerator GainedRewardPress()
    {
        // Uses whichever press clip SetAnimationsForStickerUpgrade last chose.
        return PlayAnimation(_pressAnimation);
    }

    IEnumerator ChooseRewardPress()
    {
        return PlayAnimation(ChooseRewardPressAnimation);
    }

    /// <summary>
    /// Yields each frame until the player stops.
    /// </summary>
    IEnumerator PlayAnimation(StringName name)
    {
        AnimationPlayer.Play(name);
        while (AnimationPlayer.IsPlaying())
        {
            yield return null;
        }
    }

    IEnumerator WaitForInput(Func<IEnumerator> func)
    {
        // Resetting first means a click before the wait does not end it.
        _hasInput = false;
        while (!_hasInput)
        {
            yield return null;
        }
        _hasInput = false;
        // The consuming click is marked handled so nodes later in input processing do not react to
        // it too.
        GetViewport().SetInputAsHandled();
        yield return func();
    }

    void SetText(string text)
    {
        // Every label gets the same text; ChooseRewards passes an empty string to clear them.
        foreach (var label in RewardLabels)
        {
            label.Text = text;
        }
    }
}
