/*
 * Shows one reward inside Container, either an existing Card or a sticker or coin built from a
 * reward entry, then plays an appear animation and waits for a pressed input before an optional
 * press animation. Both ShowReward overloads are coroutines stepped by the caller, and both go
 * through PlayAnimations, which yields once per frame while it waits. _Input sets the flag that
 * the wait loop polls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Godot;

public partial class CardRewardOverlay : Control
{
	[Export]
	public AnimationPlayer AnimationPlayer;

	[Export]
	public Label[] Labels;

	[Export]
	public Control Container;

	/// <summary>
	/// Set by _Input on any pressed event and cleared once the appear animation ends, so presses
	/// made during the appearance do not count.
	/// </summary>
	private bool _hasInput = false;

	public override void _Input(InputEvent @event)
	{
		if (@event.IsPressed())
		{
			_hasInput = true;
		}
	}

	public IEnumerator ShowReward(Card c, bool detachAfter = true, bool playPressAnimations = true, IEnumerator jointPress = null)
	{
		if (c.GetParent() != null)
		{
			c.Reparent(Container);
			c.Rotation = 0;
		}
		else
		{
			Container.AddChild(c);
			c.Rotation = 0;
		}
		
		// The card is shown for display only, so interaction, editing, highlight and selection are
		// all switched off.
		c.SetInputEnabled(false);
		c.SetEditMode(false);
		c.SetHighlighted(false);
		c.SetSelected(false);
		c.SetSelectable(false);

		yield return PlayAnimations(playPressAnimations, jointPress);

		// The card is removed from Container but not freed, so the caller keeps ownership of it.
		if (detachAfter)
		{
			Container.RemoveChild(c);
		}
	}
	
	public IEnumerator ShowReward(RewardPoolRepository.RewardPoolRepositoryEntry reward, bool isHolographic = false, bool playPressAnimations = true)
	{
		Visible = true;

		if (reward.RewardTypeId == RewardTypes.Sticker)
		{
			SetText(Utu.Tr("<card_pack_sticker>"));
			var tx = new TextureRect();
			tx.Texture = GameDb.StickerRepository.GetTexture(reward.RewardId);
			// Sizing the rect to the texture keeps the sticker at its native pixel size.
			tx.CustomMinimumSize = tx.Texture.GetSize();
			if (isHolographic)
			{
				tx.Material = GD.Load<ShaderMaterial>("res://Art/Materials/Sticker_Holo_Material.tres")
					?? throw new System.Exception("Failed to load `res://Art/Materials/Sticker_Holo_Material.tres`");
			}

			Container.AddChild(tx);

		}
		else if (reward.RewardTypeId == RewardTypes.Coin)
		{
			var coinPrefab = GD.Load<PackedScene>("res://Art/UI/Coin.tscn").Instantiate<Coin>();
			// For coin rewards RewardId holds the amount as text, and a non-numeric id makes
			// int.Parse throw.
			var coinValue = int.Parse(reward.RewardId);
			coinPrefab.Initialize(coinValue);
			Container.AddChild(coinPrefab);

			SetText(Utu.Tr("<card_pack_coins>"));
		}
		else
		{
			// Any reward type other than sticker or coin throws, with the type id as the message.
			throw new System.NotImplementedException(reward.RewardTypeId);
		}


		yield return PlayAnimations(playPressAnimations);
	}

	private IEnumerator PlayAnimations(bool playPressAnimations, IEnumerator jointPress = null)
	{
		AnimationPlayer.Play("Card_Reward_Appear_Animation");
		AnimationPlayer.Queue("Card_Reward_Idle_Animation");

		// Loops while the appear clip is still current; once the queued idle clip takes over, the
		// loop ends.
		while (AnimationPlayer.IsPlaying() && AnimationPlayer.CurrentAnimation == "Card_Reward_Appear_Animation")
		{
			yield return null;
		}
		
		_hasInput = false;

		while (!_hasInput)
		{
			yield return null;
		}

		if (!playPressAnimations)
		{
			yield break;
		}
		
		if (jointPress != null)
		{
			// A caller-supplied coroutine is passed together with PressAnimations to
			// CoroutineRunner.WaitAll instead of running after the press animation.
			yield return CoroutineRunner.WaitAll(jointPress, PressAnimations());
		}
		else
		{
			yield return PressAnimations();
		}	
	}

	private IEnumerator PressAnimations()
	{
		AnimationPlayer.Play("Card_Reward_Press_Animation");

		// Yields once per frame until the animation player stops.
		while (AnimationPlayer.IsPlaying())
		{
			yield return null;
		}
	}

	private void SetText(string text)
	{
		// Every label in Labels gets the same text.
		foreach (var t in Labels)
		{
			t.Text = text;
		}
	}
}
