/*
 * Runs a reward event as a coroutine through RewardOverlay, then raises EventCompleted. With
 * parameters, it grants a coin reward and offers a rolled set of pool entries to choose from.
 * Without parameters, it grants whatever the pool's GetUnlocked returns. ProxyAction is a
 * mouse-transparent control that forwards input events to a replaceable callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Godot;

public partial class RewardScreen : Control, IEvent, IView
{
    public partial class ProxyAction : Control
    {
        Action<InputEvent> _action;
        private readonly Control _c;

        public ProxyAction(Action<InputEvent> action, Control c)
        {
            _action = action;
            _c = c;
        }

        public override void _Ready()
        {
            // Ignore lets mouse events pass to controls beneath, so events reach the callback only
            // through Invoke.
            MouseFilter = MouseFilterEnum.Ignore;
        }

        public void Invoke(InputEvent @event)
        {
            _action?.Invoke(@event);
        }

        public void ReplaceAction(Action<InputEvent> action)
        {
            _action = action;
        }
    }
    

    [Export]
    public TopBar TopBar;

    [Export]
    public RewardOverlay RewardOverlay;

    public event Action EventCompleted;

    public void InitializeEvent(string poolId, string[] parameters)
    {
        // Any non-empty parameters array selects the choose path.
        CoroutineRunner.Run(parameters.Any()
            ? ChooseRewards(poolId, parameters)
            : GainRewards(poolId));
    }

    private IEnumerator ChooseRewards(string poolId, string[] parameters)
    {
        var pool = GameDb.RewardPoolRepository.GetRewardPool(poolId);
        // Expects at least three integers: min count, max count, then gold. int.Parse throws on
        // anything else.
        int minRewards = int.Parse(parameters[0]);
        int maxRewards = int.Parse(parameters[1]);
        int minGold = int.Parse(parameters[2]);
        // The range is inclusive, so 1 and 3 yield 1, 2 or 3 rewards.
        var rewardCount = RunInfo.RNG.RandiRange(minRewards, maxRewards);
        
        yield return RewardOverlay.GainRewards(new RewardPoolRepository.RewardPoolRepositoryEntry
        {
            RewardId = minGold.ToString(),
            RewardTypeId = RewardTypes.Coin,
            RewardPoolId = string.Empty,
            Weight = 0
        }, Sticker.Effect.None, true);

        var rewards = new HashSet<string>();
        var list = new List<RewardPoolRepository.RewardPoolRepositoryEntry>();
        for (int i = 0; i < rewardCount; i++)
        {
            // Ids already drawn are passed to every draw, and a failed draw throws instead of
            // returning fewer rewards.
            if (!pool.TryGetRandom(null, rewards.ToArray(), out var reward))
            {
                throw new Exception("Failed to get reward");
            }

            rewards.Add(reward.Id);
            list.Add(reward);
        }

        yield return RewardOverlay.ChooseRewards(list);

        EventCompleted?.Invoke();
    }

    private IEnumerator GainRewards(string poolId)
    {
        var pool = GameDb.RewardPoolRepository.GetRewardPool(poolId);
        yield return RewardOverlay.GainRewards(pool.GetUnlocked());

        EventCompleted?.Invoke();
    }
}
