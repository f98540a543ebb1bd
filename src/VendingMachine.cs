/*
 * Runs a paid vending-machine event that draws one special reward and several regular rewards from
 * a pool, then hands them out one claim at a time. Each purchase moves through three button steps
 * in order: knob, hatch, reward. Every step has a matching processing state that blocks further
 * presses while a coroutine runs. Each coroutine then moves the state on to the next step. A claim
 * picks a reward weighted by its remaining quantity, lowers that quantity and returns to the knob
 * step. InitializeEvent must run before any press, because it builds the reward table and hooks up
 * the buttons.
 */
using Godot;
using Godot.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class VendingMachine : Control, IEvent, IView
{
    [Export] public BaseButton KnobButton;
    [Export] public BaseButton HatchButton;
    [Export] public BaseButton RewardButton;
    [Export] public Array<Control> RewardContainers;
    [Export] public Array<Label> RewardCountLabels;
    [Export] public Array<Texture2D> RewardTextures;
    [Export] public TextureRect RewardTextureRect;
    [Export] public RewardOverlay RewardOverlay;
    [Export] public AnimationPlayer AnimationPlayer;
    [Export] public RichTextLabel PriceLabel;
    [Export] public BaseButton NoThanks;

    private readonly StringName IdleAnimation = "VendingMachine_Idle_Animation";
    private readonly StringName KnobAnimation = "VendingMachine_Press_Animation";
    private readonly StringName HatchAnimation = "VendingMachine_OpenHatch_Animation";

    private VendingMachineState _currentState;
    /// <summary>
    /// Index 0 always holds the special reward; the remaining entries hold the regular rewards in
    /// the order they were drawn.
    /// </summary>
    private RewardData[] _rewardData;
    private int _machineCost;
    private RewardPoolRepository.RewardPoolRepositoryEntry _specialReward;
    /// <summary>
    /// Counts paid knob presses since initialization; the first-try achievement check reads it.
    /// </summary>
    private int _attempts;

    public event Action EventCompleted;

    public void InitializeEvent(string poolId, string[] parameters)
    {
        _currentState = VendingMachineState.Knob;

        NoThanks.Pressed += OnNoThanks;

        // Every draw from the pool, special or regular, is filtered by this tag.
        string[] storeTag = { "draw" };

        Pool<RewardPoolRepository.RewardPoolRepositoryEntry> pool = GameDb.RewardPoolRepository.GetRewardPool(poolId);

        if (!pool.TryGetRandom(storeTag, null, out _specialReward))
        {
            throw new Exception("Failed to get special reward");
        }

        _attempts = 0;

        // parameters must hold at least two integers, the reward count followed by the price;
        // int.Parse throws on text that is not a number.
        int rewardCount = int.Parse(parameters[0]);
        _machineCost = int.Parse(parameters[1]);

        PriceLabel.Text = Utu.Tr("MACHINE_PRICE_LABEL", new object[] {_machineCost});

        // Collects each drawn id and passes it as the exclusion list, so no reward repeats, not
        // even the special one.
        HashSet<string> rewardIds = new HashSet<string>();
        rewardIds.Add(_specialReward.Id);
        List<RewardPoolRepository.RewardPoolRepositoryEntry> rewards = new List<RewardPoolRepository.RewardPoolRepositoryEntry>();
        for (int i = 0; i < rewardCount; i++)
        {
            RewardPoolRepository.RewardPoolRepositoryEntry reward;
            if (!pool.TryGetRandom(storeTag, rewardIds.ToArray(), out reward))
            {
                throw new Exception("Failed to get reward");
            }
            // A successful draw that returns null is skipped, so fewer than rewardCount regular
            // rewards can result.
            if (reward != null)
            {
                rewardIds.Add(reward.Id);
                rewards.Add(reward);
            }
        }

        // RewardContainers and RewardCountLabels need at least rewards.Count + 1 entries, because
        // index i of the table uses slot i.
        _rewardData = new RewardData[rewards.Count + 1];
        _rewardData[0] = new RewardData(_specialReward, 1, RewardContainers[0], RewardCountLabels[0], Sticker.Effect.Gold);

        for (int i = 1; i < _rewardData.Length; i++)
        {
            // Quantity is min(3, i + 1): entry 1 gets 2, and entries 2 and later get 3, so three
            // rewards yield quantities 1, 2, 3, 3.
            _rewardData[i] = new RewardData(rewards[i-1], Mathf.Min(3, i + 1), RewardContainers[i], RewardCountLabels[i], Sticker.Effect.None);
        }

        KnobButton.Pressed += OnKnob;
        HatchButton.Pressed += OnHatch;
        RewardButton.Pressed += OnReward;

        AnimationPlayer.Play(IdleAnimation);

        RewardOverlay.Visible = false;
    }

    private void OnNoThanks()
    {
        EventCompleted?.Invoke();
    }

    private void OnKnob()
    {
        if (_currentState != VendingMachineState.Knob)
        {
            GD.PrintErr($"Tried to use knob but current state is: {_currentState}");
            return;
        }

        // Stock is checked before coins are taken, so the player is not charged when nothing is
        // left.
        if (!AnyRewardsRemaining())
        {
            MessageCard.Instance.ShowMessage("VENDINGMACHINE_NOMOREREWARDS");
            return;
        }

        if (RunInfo.Coins < _machineCost)
        {
            MessageCard.Instance.ShowMessage(Utu.Tr("MESSAGECARD_NOTENOUGHCOIN"));
            return;
        }

        // The coin deduction and the attempt count happen before the animation starts.
        RunInfo.Coins -= _machineCost;

        _attempts++;
        _currentState = VendingMachineState.ProcessingKnob;
        CoroutineRunner.Run(ProcessKnob());
    }

    private IEnumerator ProcessKnob()
    {
        yield return PlayAnimation(KnobAnimation);
        _currentState = VendingMachineState.Hatch;
    }

    private void OnHatch()
    {
        if (_currentState != VendingMachineState.Hatch)
        {
            GD.PrintErr($"Tried to open hatch but current state is: {_currentState}");
            return;
        }

        _currentState = VendingMachineState.ProcessingHatch;
        // The hatch shows a random texture that is picked independently of the reward granted
        // later.
        RewardTextureRect.Texture = GetRandomRewardTexture();
        CoroutineRunner.Run(ProcessHatch());
    }

    private IEnumerator ProcessHatch()
    {
        yield return PlayAnimation(HatchAnimation);
        _currentState = VendingMachineState.Reward;
    }

    private void OnReward()
    {
        if (_currentState != VendingMachineState.Reward)
        {
            GD.PrintErr($"Tried to claim reward but current state is: {_currentState}");
            return;
        }

        _currentState = VendingMachineState.ProcessingReward;
        RewardData rewardData;
        if (!TryGetRandomReward(out rewardData))
        {
            GD.PrintErr("Failed to get random reward data from rewards");
            return;
        }
        CoroutineRunner.Run(ProcessReward(rewardData));
    }

    private IEnumerator ProcessReward(RewardData rewardData)
    {
        RewardOverlay.Visible = true;
        AnimationPlayer.Play(IdleAnimation);

        // Waits for the overlay to finish granting the reward before updating stock and the state.
        yield return RewardOverlay.GainRewards(rewardData.Reward, rewardData.StickerEffect, true);

        // The achievement needs the special reward on the very first paid press, compared by
        // RewardId.
        if (_attempts == 1 && rewardData.Reward.RewardId == _specialReward.RewardId)
        {
            Achievement.GetSpecialStickerFirstTryVendingMachine.Progress();
        }

        // The Quantity setter also refreshes the count label.
        rewardData.Quantity -= 1;

        RewardOverlay.Visible = false;
        _currentState = VendingMachineState.Knob;
    }

    private bool AnyRewardsRemaining()
    {
        return _rewardData.Sum(r => r.Quantity) > 0;
    }

    private bool TryGetRandomReward(out RewardData rewardData)
    {
        // Weighted pick: rand falls in 1..sum, and the loop walks cumulative quantities until the
        // total reaches rand. With quantities 1, 2, 3, sum is 6, so rand 1 picks entry 0, rand 2–3
        // picks entry 1 and rand 4–6 picks entry 2. Entries with zero quantity add nothing and
        // cannot be chosen.
        int sum = _rewardData.Where(r => r.Quantity > 0).Sum(r => r.Quantity);
        int rand = RunInfo.RNG.RandiRange(1, sum);

        int runningValue = 0;
        for (int i = 0; i < _rewardData.Length; i++)
        {
            runningValue += _rewardData[i].Quantity;
            if (runningValue >= rand)
            {
                rewardData = _rewardData[i];
                return true;
            }
        }

        rewardData = null;
        return false;
    }

    private IEnumerator PlayAnimation(StringName name)
    {
        AnimationPlayer.Play(name);

        // Polls once per frame until playback stops, so the calling coroutine resumes only after
        // the animation ends.
        while (AnimationPlayer.IsPlaying())
        {
            yield return null;
        }
    }

    private Texture2D GetRandomRewardTexture()
    {
        return RewardTextures[RunInfo.RNG.RandiRange(0, RewardTextures.Count - 1)];
    }

    /// <summary>
    /// Each input state is followed by its processing state, and the cycle returns from
    /// ProcessingReward to Knob.
    /// </summary>
    private enum VendingMachineState
    {
        Knob,
        ProcessingKnob,
        Hatch,
        ProcessingHatch,
        Reward,
        ProcessingReward,
    }

    /// <summary>
    /// Pairs a reward with its remaining count and its display nodes. The constructor adds a
    /// sticker for the reward to the container.
    /// </summary>
    public class RewardData
    {
        private int _quantity;

        public RewardData(RewardPoolRepository.RewardPoolRepositoryEntry reward, int quantity, Control container, Label label, Sticker.Effect stickerEffect)
        {
            Reward = reward;
            Container = container;
            Label = label;
            StickerEffect = stickerEffect;
            Quantity = quantity;

            Sticker sticker = Card.CachedStickerScene.Instantiate<Sticker>();
            sticker.Initialize(Reward.RewardId, StickerEffect);
            sticker.IsOwnedByPlayer = true;
            sticker.SetEditMode(false);
            sticker.SetAnchorsPreset(Control.LayoutPreset.FullRect);
            // After the full-rect preset, all anchors are set to zero so the sticker sits at the
            // top-left and keeps its own size.
            sticker.AnchorBottom = 0.0f;
            sticker.AnchorTop = 0.0f;
            sticker.AnchorLeft = 0.0f;
            sticker.AnchorRight = 0.0f;
            // Sizes the sticker to its texture, so the sticker keeps that size.
            sticker.CustomMinimumSize = sticker.Texture.Texture.GetSize();
            sticker.Size = sticker.CustomMinimumSize;

            Container.AddChild(sticker);
        }

        public RewardPoolRepository.RewardPoolRepositoryEntry Reward { get; }
        public int Quantity
        {
            get => _quantity;
            set
            {
                _quantity = value;
                // The label is optional; without one, only the stored value changes.
                if (Label != null)
                {
                    Label.Text = "X" + Quantity.ToString();
                }
            }
        }
        public Control Container { get; }
        public Label Label { get; }
        public Sticker.Effect StickerEffect { get; }
    }
}
