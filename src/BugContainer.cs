/*
 * Keeps a bug Count and shows up to MaxVisibleBugs bug nodes at random points inside this
 * control's size. AddBug and Clear change Count and then call UpdateBugVisuals. That method reuses
 * hidden nodes from _bugs before it instances a new random variant, and it hides every pooled bug
 * past Count.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class BugContainer : Control
{
	//Holds the different random variants of bugs.
	[Export] public PackedScene[] BugVariants;
	public int Count { get; private set; }
	public int MaxVisibleBugs = 14;
	List<Bug> _bugs = new List<Bug>();

	public override void _Ready()
	{
		UpdateBugVisuals();
	}
	public void UpdateBugVisuals()
	{
		for (int i = 0; i < Count && i < MaxVisibleBugs; i++)
		{
			Vector2 random_position = GetRandomPosition();

			if (_bugs.Count > i)
			{
				if (!_bugs[i].Visible)
				{
					_bugs[i].Position = random_position;
					_bugs[i].Appear();
				}
			}
			else
			{
				int bugVariant = GD.RandRange(0, BugVariants.Length - 1);
				Bug bug = (Bug) BugVariants[bugVariant].Instantiate();
				bug.Name = "Bug" + i;
				bug.Position = random_position;
				bug.MoveArea = this.Size;
				AddChild(bug);
				_bugs.Add(bug);
				bug.Appear();
			}
		}
		// The loop starts at Count, not at MaxVisibleBugs, so with Count 3 and five pooled bugs,
		// bugs 3 and 4 disappear.
		for (int i = Count; i < _bugs.Count; i++)
		{
			_bugs[i].Disappear();
		}
	}
	public List<Bug> GetVisibleBugs()
	{
		return _bugs.Where((bug) => bug.Visible).ToList();
	}
	public void Clear()
	{
		Count = 0;
		UpdateBugVisuals();
	}
	public void AddBug(int amount)
	{
		Count += amount;
		// A negative amount can lower Count, but never below zero.
		Count = Math.Max(0, Count);
		UpdateBugVisuals();
	}

	Vector2 GetRandomPosition()
	{
		return new Vector2(this.Size.X * GD.Randf(), this.Size.Y * GD.Randf());
	}
}
