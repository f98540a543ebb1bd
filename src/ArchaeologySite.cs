/*
 * Runs a dig-site event in which the player presses sand piles to uncover a random number of
 * sticker rewards. InitializeEvent picks how many piles may be opened and wires each pile button
 * to the treasure container and animation player at the same index. A press starts a coroutine
 * only when no dig is running and the quota is not met. The coroutine draws a reward from the
 * pool, places the sticker, plays the brushing animation, then hides the pile and shows the reward
 * overlay. After the last allowed dig, EventCompleted fires and _running stays true, so later
 * presses are ignored.
 */
using Godot;
using Godot.Collections;
using System;
using System.Collections;

public partial class ArchaeologySite : Control, IEvent, IView
{
    [Export] public Array<TextureButton> Piles;
    [Export] public Array<Control> HiddenTreasureContainers;
    [Export] public Array<AnimationPlayer> HiddenTreasureAnimationPlayers;
    [Export] public RewardOverlay RewardOverlay;
    [Export] public TopBar TopBar;
    
    public event Action EventCompleted;
    private readonly StringName _sandBrushing = "Sand_Brushing_Animation";
    private string _poolId;
    private int _quantity;
    private int _opened;
    private bool _running;
    
    public override void _Ready()
    {
        RewardOverlay.Visible = false;
    }
    
    public void InitializeEvent(string poolId, string[] parameters)
    {
        _poolId = poolId;
        // The first two parameters are the inclusive bounds for the dig count; for example "1" and
        // "3" allow one to three piles.
        int min = int.Parse(parameters[0]);
        int max = int.Parse(parameters[1]);
        _quantity = RunInfo.RNG.RandiRange(min, max);
        
        // The three exported arrays are matched by index, so the containers and players need at
        // least Piles.Count entries.
        for (int i = 0; i < Piles.Count; i++)
        {
            // Copying into locals gives each lambda its own pile, container and player instead of
            // sharing the loop index.
            var pile = Piles[i];
            var treasureContainer = HiddenTreasureContainers[i];
            var animationPlayer = HiddenTreasureAnimationPlayers[i];
            pile.Pressed += () => OnPilePressed(pile, treasureContainer, animationPlayer);
        }
    }

    private void OnPilePressed(TextureButton button, Control treasureContainer, AnimationPlayer animationPlayer)
    {
        if (_running || _opened >= _quantity)
        {
            return;
        }

        _running = true;
        // The counter rises at press time, so the check after the overlay already counts this
        // pile.
        _opened++;
        CoroutineRunner.Run(Run(button, _poolId, treasureContainer, animationPlayer));
    }

    private IEnumerator Run(TextureButton button, string poolId, Control treasureContainer, AnimationPlayer animationPlayer)
    {
        if (!GameDb.RewardPoolRepository.GetRewardPool(poolId).TryGetRandom(null, null, out var reward))
        {
            throw new Exception($"Failed to get reward");
        }
        
        var effect = reward.RollStickerEffect();
        SetRewardObject(reward.RewardId, effect, treasureContainer);
        yield return PlayAnimation(animationPlayer, _sandBrushing);
        
        button.Visible = false;
        RewardOverlay.Visible = true;
        yield return RewardOverlay.GainRewards(reward, effect);
        RewardOverlay.Visible = false;

        if (_opened >= _quantity)
        {
            EventCompleted?.Invoke();
            yield break;
        }

        _running = false;
    }

    private Control SetRewardObject(string stickerId, Sticker.Effect stickerEffect, Control targetContainer)
    {
        // Clears the sticker a previous dig left in this container.
        if (targetContainer.GetChildCount() > 0)
        {
            targetContainer.RemoveChild(targetContainer.GetChild(0));
        }
        var sticker = Card.CachedStickerScene.Instantiate<Sticker>();
        sticker.Initialize(stickerId, stickerEffect);
        targetContainer.AddChild(sticker);
        sticker.SetAnchorsPreset(LayoutPreset.FullRect);
        // The anchors are zeroed after FullRect so the sticker keeps its texture size instead of
        // stretching to the container.
        sticker.AnchorBottom = 0;
        sticker.AnchorTop = 0;
        sticker.AnchorLeft = 0;
        sticker.AnchorRight = 0;
        sticker.CustomMinimumSize = GameDb.StickerRepository.GetTexture(stickerId).GetSize();
        sticker.Size = sticker.CustomMinimumSize;
        return sticker;
    }

    private IEnumerator PlayAnimation(AnimationPlayer animationPlayer, string name, Action doAfterPlay = null)
    {
        // Stopping, seeking to zero with an update and replaying makes the animation start from
        // its first frame.
        animationPlayer.Stop();
        animationPlayer.Play(name);
        animationPlayer.Stop();
        animationPlayer.Seek(0, true);
        animationPlayer.Play(name);
        doAfterPlay?.Invoke();
        // Yields once per step until playback ends, holding the caller until the brushing
        // finishes.
        while (animationPlayer.IsPlaying())
        {
            yield return null;
        }
    }
}
