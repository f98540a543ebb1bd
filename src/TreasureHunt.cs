using Godot;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class TreasureHunt : Control, IEvent, IView
{
	[Export] public Panel PanelSand;
	[Export] public Sprite2D RewardSprite2D;
	[Export] public TopBar TopBar;
	[Export] public Panel PanelOverlay;
	[Export] public CenterContainer RewardContainer;
	[Export] public AnimationPlayer AnimationPlayer;
	[Export] public Label[] TitleLabels;
	[Export] public Label[] RewardLabels;

	public event Action EventCompleted;

	/// <summary>
	/// Set by a left press while the pause menu is closed, and cleared by WaitForInput before and
	/// after each wait, so only a click made during the wait advances a step.
	/// </summary>
	private bool _hasInput;

	public override void _Input(InputEvent @event)
	{
		if (@event is InputEventMouseButton mouseButton)
		{
			if (mouseButton.Pressed && mouseButton.ButtonIndex == MouseButton.Left && !PauseMenu.IsPauseMenuOpen)
			{
				_hasInput = true;
			}
		}
	}

	/// <summary>
	/// Hides the overlay and starts the event as a coroutine; parameters must hold at least three
	/// strings, the minimum count, the maximum count and a unique flag.
	/// </summary>
	public void InitializeEvent(string poolId, string[] parameters)
	{
		PanelOverlay.Visible = false;
		CoroutineRunner.Run(RunEvent(poolId, parameters));
	}

	private IEnumerator RunEvent(string poolId, string[] parameters)
	{
		var repositoryEntry = GameDb.RewardPoolRepository.GetRewardPool(poolId);

		// parse:
		// [quantity x->y, unique?]
		var min = int.Parse(parameters[0]);
		var max = int.Parse(parameters[1]);
		var unique = bool.Parse(parameters[2]);
		// Number of rewards to draw, picked by RunInfo.RNG between min and max; for example,
		// parameters "1", "3", "true" give between one and three unique draws.
		var quantity = RunInfo.RNG.RandiRange(min, max);

		// Ids already drawn, passed as an exclusion array only when unique is true; otherwise null
		// is passed and repeats are possible.
		var idsPicked = new HashSet<string>();
		var generatedAmount = 0;
		while (generatedAmount < quantity)
		{
			AnimationPlayer.Play("Shovel_Idle_Animation");
			// On later passes the overlay still shows the last reward, so one frame is yielded
			// before it is hidden.
			if (PanelOverlay.Visible)
			{
				yield return null;
			}
			PanelOverlay.Visible = false;

			// When no reward can be drawn the coroutine throws, and EventCompleted is not raised.
			if (!repositoryEntry.TryGetRandom(null, unique ? [.. idsPicked] : null, out var reward))
			{
				throw new Exception("Failed to get reward");
			}

			idsPicked.Add(reward.Id);
			yield return null;

			// Rolled for every reward, but only the sticker branches use the result.
			var isHolographic = reward.RollStickerEffect();

			if (reward.RewardTypeId == RewardTypes.Sticker)
			{
				SetRewardObject(reward.RewardId, isHolographic);
			}
			else if (reward.RewardTypeId == RewardTypes.Coin)
			{
				// Coin rewards store their amount as a numeric string in RewardId.
				var coins = int.Parse(reward.RewardId);
				SetRewardObject(coins);
			}
			else if (reward.RewardTypeId == RewardTypes.Item)
			{
				SetRewardObject(reward.RewardId);
			}
			else
			{
				throw new NotImplementedException($"Reward type: {reward.RewardTypeId} is not yet implemented for TreasureHunt");
			}

			// Each step waits for its own fresh click: dig, then lift, then reveal the reward.
			yield return WaitForInput(Dig);
			yield return WaitForInput(Lift);
			yield return WaitForInput(ShowRewardView);

			// The reward object placed by SetRewardObject, used as the origin of the top bar gain
			// animation.
			var rewardElement = (Control)RewardContainer.GetChild(0);

			IEnumerator ClaimRewardSequence()
			{
				// The press animation and the reward grant run together, and the sequence ends
				// only when both have finished.
				yield return CoroutineRunner.WaitAll([
					ClaimReward(),
					DoRewardFunc()
				]);

				IEnumerator DoRewardFunc()
				{
					if (reward.RewardTypeId == RewardTypes.Sticker)
					{
						yield return TopBar.AnimateStickerGained(rewardElement, true);
						RunInfo.StickerBook.AddSticker(reward.RewardId, isHolographic);
					}
					else if (reward.RewardTypeId == RewardTypes.Coin)
					{
						yield return TopBar.AnimateCoinsGained(rewardElement, true);
						var coins = int.Parse(reward.RewardId);
						RunInfo.Coins += coins;
					}
					else if (reward.RewardTypeId == RewardTypes.Item)
					{
						// Items get no top bar animation and are added to the run immediately.
						RunInfo.SelectedItemIds.Add(reward.RewardId);
					}
					else
					{
						throw new NotImplementedException($"Reward type: {reward.RewardTypeId} is not yet implemented for TreasureHunt");
					}
				}
			}

			// A fourth click claims the reward, and only then is this draw counted.
			yield return WaitForInput(ClaimRewardSequence);

			generatedAmount++;
		}

		// Raised once, after every drawn reward has been claimed.
		EventCompleted?.Invoke();
	}

	/// <summary>
	/// Runs func only after a click that arrives after this call has started.
	/// </summary>
	private IEnumerator WaitForInput(Func<IEnumerator> func)
	{
		_hasInput = false;
		while (!_hasInput)
		{
			yield return null;
		}
		_hasInput = false;
		yield return func();
	}

	private IEnumerator ShowRewardView()
	{
		RewardContainer.Scale = Vector2.Zero;
		RewardSprite2D.Texture = null;

		PanelOverlay.Visible = false;
		// The overlay becomes visible as soon as the appear animation starts, not when it ends,
		// because doAfterPlay runs before the wait loop.
		yield return PlayAnimation("TreasureHunt_Reward_Appear_Animation", () =>
		{
			PanelOverlay.Visible = true;
		});

		AnimationPlayer.Play("TreasureHunt_Reward_Idle_Animation");
	}

	private IEnumerator ClaimReward()
	{
		yield return PlayAnimation("TreasureHunt_Reward_Press_Animation");
	}

	private IEnumerator Dig()
	{
		// Returns the animation coroutine directly instead of wrapping it, and WaitForInput yields
		// it the same way.
		return PlayAnimation("Shovel_Dig_Animation");
	}

	private IEnumerator Lift()
	{
		return PlayAnimation("Shovel_Lift_Animation");
	}

	private IEnumerator PlayAnimation(string name, Action doAfterPlay = null)
	{
		AnimationPlayer.Stop();
		AnimationPlayer.Play(name);
		// Animation player has bug where it doesn't start playing an animation if it's playing an animation
		// Solution is to stop the current animation, then seek 0 of the current animation, then play the animation
		AnimationPlayer.Stop();
		AnimationPlayer.Seek(0, true);
		AnimationPlayer.Play(name);

		// Invoked once playback has begun, before waiting for it to finish.
		doAfterPlay?.Invoke();

		while (AnimationPlayer.IsPlaying())
		{
			yield return null;
		}
	}

	private void SetRewardObject(string stickerId, Sticker.Effect stickerEffect)
	{
		// Detaches the previous reward so that GetChild(0) in RunEvent finds this one.
		if (RewardContainer.GetChildCount() > 0)
		{
			RewardContainer.RemoveChild(RewardContainer.GetChild(0));
		}

		RewardSprite2D.Texture = GameDb.StickerRepository.GetTexture(stickerId);

		var sticker = ResourceLoader.Load<PackedScene>("res://Core/Sticker/Sticker.tscn").Instantiate<Sticker>();
		sticker.Initialize(stickerId, stickerEffect);
		RewardContainer.AddChild(sticker);

		// When a texture exists, the sticker is given zero anchors and sized to the texture, so
		// the center container centers it at that size.
		if (RewardSprite2D.Texture != null)
		{
			sticker.SetAnchorsPreset(LayoutPreset.FullRect);
			sticker.AnchorBottom = 0;
			sticker.AnchorTop = 0;
			sticker.AnchorLeft = 0;
			sticker.AnchorRight = 0;
			sticker.CustomMinimumSize = RewardSprite2D.Texture.GetSize();
			sticker.Size = sticker.CustomMinimumSize;
		}

		var rewardText = Utu.Tr("");
		SetText(rewardText, false);
	}

	private void SetRewardObject(string itemId)
	{
		if (RewardContainer.GetChildCount() > 0)
		{
			RewardContainer.RemoveChild(RewardContainer.GetChild(0));
		}

		RewardSprite2D.Texture = GameDb.ItemsRepository.GetTexture(itemId);

		var item = GameDb.ItemsRepository.CreateItem(itemId);
		RewardContainer.AddChild(item);

		if (RewardSprite2D.Texture != null)
		{
			item.SetAnchorsPreset(LayoutPreset.FullRect);
			item.AnchorBottom = 0;
			item.AnchorTop = 0;
			item.AnchorLeft = 0;
			item.AnchorRight = 0;
			item.CustomMinimumSize = RewardSprite2D.Texture.GetSize();
			item.Size = item.CustomMinimumSize;
		}

		var rewardText = Utu.Tr("");
		SetText(rewardText, false);
	}

	private void SetRewardObject(int coins)
	{
		if (RewardContainer.GetChildCount() > 0)
		{
			RewardContainer.RemoveChild(RewardContainer.GetChild(0));
		}

		RewardSprite2D.Texture = ResourceLoader.Load<Texture2D>("res://Art/Textures/UI/Coin_Texture.png");

		var textureRect = new TextureRect();
		textureRect.Texture = ResourceLoader.Load<Texture2D>("res://Art/Textures/UI/Coin_Texture.png");
		textureRect.CustomMinimumSize = textureRect.Texture.GetSize();
		RewardContainer.AddChild(textureRect);

		// Only amounts above one use the plural title and the formatted coin label; for example, 5
		// coins is plural, while 1 coin gets the singular title.
		var plural = coins > 1;
		var rewardText = plural ? Utu.Tr("REWARDSCREEN_SUBLABEL_COIN_PLURAL", [coins]) : Utu.Tr("");
		SetText(rewardText, plural);
	}

	private void SetText(string text, bool plural)
	{
		// Every title label receives the same title and every reward label the same text.
		foreach (var label in TitleLabels)
		{
			label.Text = plural ? Utu.Tr("TREASUREHUNT_POPUP_TITLE_PLURAL") : Utu.Tr("TREASUREHUNT_POPUP_TITLE");
		}
		foreach (var label in RewardLabels)
		{
			label.Text = text;
		}
	}
}
