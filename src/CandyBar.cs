/*
 * Shows CandyCount as separate candy nodes while it fits within MaxVisibleCandy, and otherwise as
 * one candy with an "x" count label. UpdatePointVisuals rebuilds that layout and then replays the
 * last cost preview kept in _currentCardCost. That preview is VisualizeCardCost, which marks the
 * candies a card would use. AddCandy clamps the count and triggers the refresh.
 */
using Godot;
using System;
using System.Collections.Generic;

public partial class CandyBar : Control
{
	[Export] PackedScene _candyScene;
	public int CandyCount { get; private set; }
	public int MaxVisibleCandy = 4;
	List<Control> _candies = new List<Control>();

	int _currentCardCost = 0;

	public override void _Ready()
	{
		UpdatePointVisuals();
	}

	public void VisualizeCardCost(int cardCost)
	{
		_currentCardCost = cardCost;
		if (CandyCount == 0) return;
		// This is the number of candies left after paying. With 3 candies and cost 2 it is 1, so
		// candy 0 plays the default animation and candies 1 and 2 play the will-be-used ones.
		int neutralizedCandyCount = Math.Max(0, CandyCount - cardCost);
		if (CandyCount <= MaxVisibleCandy)
		{
			for (int i = 0; i < CandyCount; i++)
			{
				var animPlayer = _candies[i].GetNode("AnimationPlayer") as AnimationPlayer;
				if (i < neutralizedCandyCount)
				{
					animPlayer.Play("Candy_Default_Animation");
				}
				else
				{
					animPlayer.Play("Candy_WillBeUsed_Start_Animation");
					animPlayer.Queue("Candy_WillBeUsed_Idle_Animation");
				}
			}
		}
		else
		{
			//get animationplayer from first candy
			var animPlayer = _candies[0].GetNode("AnimationPlayer") as AnimationPlayer;
			// In the compact layout, any cost highlights the single candy. Its label shows the
			// remaining count, so 6 candies and cost 2 give x4.
			if (cardCost > 0)
			{
				animPlayer.Play("Candy_WillBeUsed_Number_Start_Animation");
				animPlayer.Queue("Candy_WillBeUsed_Number_Idle_Animation");
			}
			else
			{
				animPlayer.Play("Candy_Default_Animation");
			}
			(_candies[0].GetNode("%CandyLabel") as OutLineLabel).Text = $"x{neutralizedCandyCount}";
		}


	}
	public void UpdatePointVisuals()
	{
		Control container = GetNode<Control>("%CandyContainer");
		if (CandyCount <= MaxVisibleCandy)
		{
			if (_candies.Count > 0)
				(_candies[0].GetNode("%CandyLabel") as OutLineLabel).Visible = false;

			for (int i = 0; i < CandyCount && i < MaxVisibleCandy; i++)
			{
				if (_candies.Count > i)
				{
					_candies[i].Visible = true;
				}
				else
				{
					Control newCoin = _candyScene.Instantiate<Control>();
					newCoin.Name = "FavPoint" + i;
					container.AddChild(newCoin);
					_candies.Add(newCoin);
				}
			}
			for (int i = CandyCount; i < _candies.Count; i++)
			{
				_candies[i].Visible = false;
			}
		}
		else
		{
			if (_candies.Count == 0)
			{
				Control newCoin = _candyScene.Instantiate<Control>();
				newCoin.Name = "FavPoint" + 0;
				container.AddChild(newCoin);
				_candies.Add(newCoin);
			}
			_candies[0].Visible = true;
			var _label = _candies[0].GetNode("%CandyLabel") as OutLineLabel;
			_label.Text = $"x{CandyCount}";
			_label.Visible = true;

			for (int i = 1; i < _candies.Count; i++)
			{
				_candies[i].Visible = false;
			}
		}
		VisualizeCardCost(_currentCardCost);
	}
	public void AddCandy(int amount, int? limit = null)
	{
		CandyCount += amount;
		CandyCount = Math.Max(0, CandyCount);
		// The limit is applied after the clamp at zero, so a limit of 5 with 3 candies plus 4
		// gives 5.
		if (limit != null)
		{
			CandyCount = Math.Min((int)limit, CandyCount);
		}
		UpdatePointVisuals();
	}
}
