/*
 * Keeps a school of fish nodes in step with Count and steers it around this control.
 * UpdateFishPool creates, reuses or hides fish instances, up to MaxVisibleFish of them. Every 5–7
 * seconds _Process picks a new target, and MoveFish sends each floating, visible fish to its own
 * slot from GetFishPositions, a hexagonal packing around that target. ScatterFish pushes fish away
 * from a point; the area form also delays the next regroup by 3 seconds. AddFish and Clear change
 * Count and rebuild the pool immediately.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class FishTank : Control
{
    [Export]
    public PackedScene[] FishVariants;

    [Export]
    private float _fishDistance = 150f;

    [Export]
    private bool _testInput;

    [Export]
    private bool _simulate;

    [Export]
    private int _startFish;

    /// <summary>
    /// Count may exceed this cap, in which case the extra fish are counted but never instantiated.
    /// </summary>
    public int MaxVisibleFish = 20;
    public Vector2 SpawnPosition = Vector2.Zero;

    public int Count { get; private set; } = 0;

    private List<FieldEffect_Fish> _fishSchool = new List<FieldEffect_Fish>();
    private List<(Vector2 position, float weight, float range)> _attractors = new List<(Vector2 position, float weight, float range)>();
    private List<(Vector2 position, float weight, float range)> _deflectors = new List<(Vector2 position, float weight, float range)>();

    private float _fishWeight = 1f;
    private float _fishAvoid = 1f;
    private Vector2 _targetPos;



    private Vector2 _center;
    private bool flipFlop;
	private double _waitTimer;

    public override void _Ready()
    {
        _targetPos = Size / 2f;
        _center = this.Size / 2f;


        UpdateFishPool();

        if (_startFish > 0)
        {
            AddFish(_startFish);
        }
    }

    public void UpdateFishPool()
    {
        // With reduced visuals the pool is left as it is, so no fish is created, shown or hidden,
        // though Count still changes.
        if (GameSettings.Instance.ReduceTokenVisuals)
        {
            return;
        }

        // A random spawn point is drawn on every pass, but it is only used for a hidden fish being
        // shown again or a new fish.
        for (int i = 0; i < Count && i < MaxVisibleFish; i++)
        {
            SpawnPosition = GetRandomPosition();

            if (_fishSchool.Count > i)
            {
                if (!_fishSchool[i].Visible)
                {
                    _fishSchool[i].Position = SpawnPosition;
                    _fishSchool[i].TargetPosition = SpawnPosition;
                    _fishSchool[i].Appear();
                }

                continue;
            }

            // The integer RandRange includes both ends, so every variant can be picked.
            int variantId = GD.RandRange(0, FishVariants.Length - 1);
			FieldEffect_Fish fish = FishVariants[variantId].Instantiate<FieldEffect_Fish>();

            fish.Name = $"Fish{i}";

            fish.Position = SpawnPosition;
            fish.TargetPosition = SpawnPosition;
            AddChild(fish);
            _fishSchool.Add(fish);
            fish.Appear();

            // Clicking a fish pushes only that fish 100 units away from the click point; unlike
            // the area scatter, this does not reset the regroup timer.
            fish.OnClicked += (clickPosition) => { ScatterFish(fish, clickPosition - GlobalPosition, 100f); };
        }

        // Instances at index Count and above are hidden. For example, if Count drops from 8 to 5,
        // fish 5, 6 and 7 disappear but stay in the list for later reuse.
        for (int i = Count; i < _fishSchool.Count; i++)
        {
            _fishSchool[i].Disappear();
        }
    }

    public override void _Input(InputEvent @event)
    {
        if (_testInput)
        {
            UpdateTestInput(@event);
        }
    }

    private void UpdateTestInput(InputEvent @event)
    {
        if (@event is InputEventMouseButton mb)
        {
            if (!mb.Pressed)
            {
                return;
            }

            if (mb.ButtonIndex == MouseButton.Left)
            {
                // Click positions are made local by subtracting the control's global position,
                // matching the fish Position values.
                Vector2 clickPosition = GetGlobalMousePosition() - GlobalPosition;
                _targetPos = clickPosition;

                MoveFish();

                GD.Print($"Clicked on {clickPosition}");
            }
            if (mb.ButtonIndex == MouseButton.Right)
            {
				Vector2 clickPosition = GetGlobalMousePosition() - GlobalPosition;
				_targetPos = clickPosition;

                ScatterFish(clickPosition, 500f);

				GD.Print($"Clicked on {clickPosition}");
			}



		}
    }

    public void MoveFish()
    {
        Vector2 targetPos = _targetPos;

        // The slot index only advances for fish that actually move, so the moving fish fill slots
        // 0, 1, 2… in order, with slot 0 being the target itself. The list holds one slot per
        // pooled fish, so there are always enough.
        int targetPositionIndex = 0;
        List<Vector2> fishPositions = GetFishPositions(targetPos, _fishSchool.Count, 0, 10);

        for (int i=0; i<_fishSchool.Count; i++)
        {
            FieldEffect_Fish fish = _fishSchool[i];

            // Fish in any other animation state keep their current motion and take no slot.
            if (fish.State != FieldEffect_Fish.AnimationState.Float)
            {
                continue;
            }

			if (!fish.Visible)
			{
				continue;
			}

			Vector2 newTarget = fishPositions[targetPositionIndex];
            fish.TravelDurationMultiplier = 1.0;
			fish.MoveTo(newTarget, false);

            targetPositionIndex++;
		}
    }

	public void ScatterFish(Vector2 scatterPosition, float radius)
	{
		_waitTimer = 3;

		// Distances are compared squared to avoid a square root. With radius 500, a fish 300 away
		// gives 90000 < 250000, so it is scattered.
		double squaredRadius = Math.Pow(radius, 2);

		for (int i = 0; i < _fishSchool.Count; i++)
		{
            FieldEffect_Fish fish = _fishSchool[i];

            if (!fish.Visible)
			{
				continue;
			}
            if (fish.Disappearing)
            {
                continue;
            }
			if (!IsInArea(fish.Position, scatterPosition, squaredRadius))
			{
				continue;
			}

			ScatterFish(fish, scatterPosition, radius);
		}
	}

	public void ScatterFish(FieldEffect_Fish fish, Vector2 scatterPosition, float radius)
	{
		// The fish is placed exactly radius units from the scatter point, along the line from that
		// point through the fish's current position. Its multiplier is 0.2, against the 1.0 that
		// MoveFish uses.
		Vector2 targetPosition = scatterPosition + (fish.Position - scatterPosition).Normalized() * radius;
		fish.TravelDurationMultiplier = 0.2;
		fish.MoveTo(targetPosition, true);
	}

	/// <summary>
	/// The radius argument is already squared by the caller.
	/// </summary>
	private bool IsInArea(Vector2 fishPosition, Vector2 areaPosition, double radius)
	{
		return ((fishPosition - areaPosition).LengthSquared() < radius);
	}

	public override void _Process(double delta)
    {
        if (_waitTimer > 0)
        {
            _waitTimer -= delta;
        }

        if (_waitTimer <= 0)
        {
            // The offset is a random point in the left half of the width and anywhere in the
            // height. On alternate ticks the target is shifted right by half the width, so the
            // school swings between halves. For example, at width 800 the target x alternates
            // between 0–400 and 400–800.
            Vector2 offset = GetRandomPosition();
            offset.X /= 2f;

            Vector2 center = Size / 2f;
			center.Y = 0;
            _targetPos = flipFlop ? offset : center + offset;
            flipFlop = !flipFlop;

            MoveFish();

            // The next regroup comes 5 to 7 seconds later.
            _waitTimer = 5f + GD.Randf() * 2f;
		}

		return;
    }

    /// <summary>
    /// Starting at the target, each ring i is walked as a hexagon of 6i points on a lattice with
    /// spacing _fishDistance, and the result stops as soon as fishCount points exist. With the
    /// defaults there are at most 1 + 3·10·11 = 331 points; a fishCount of 7 yields the target plus
    /// the six neighbours 150 units away.
    /// </summary>
    public List<Vector2> GetFishPositions(Vector2 target, int fishCount, int minRadius = 0, int maxRadius = 10)
    {
        List<Vector2> resultPositions = new List<Vector2>(fishCount);
        if (minRadius == 0)
        {
            resultPositions.Add(target);
        }

        Vector2 nextPoint = Vector2.Zero;
        int currCount = 0;
        for (int i = Mathf.Max(minRadius + 1, 1); i <= maxRadius; i++)
        {
            Vector2 direction = Vector2.Right * _fishDistance;
            nextPoint += direction;
            currCount++;
            resultPositions.Add(target + nextPoint);
            if (resultPositions.Count >= fishCount)
            {
                return resultPositions;
            }

            direction = direction.Rotated(Mathf.DegToRad(-120));
            for (int j = 0; j < i; j++)
            {
                nextPoint += direction;
                currCount++;
                resultPositions.Add(target + nextPoint);
                if (resultPositions.Count >= fishCount)
                {
                    return resultPositions;
                }
            }

            for (int j = 0; j < 5; j++)
            {
                direction = direction.Rotated(Mathf.DegToRad(-60));
                for (int k = 0; k < i; k++)
                {
                    nextPoint += direction;
                    currCount++;

					// The final step of the ring lands back on its first point, so it is not added again.
					if (j != 4 || k < i - 1)
                    {
                        resultPositions.Add(target + nextPoint);
					}

					if (resultPositions.Count >= fishCount)
                    {
                        return resultPositions;
                    }
                }
            }
        }

        return resultPositions;
    }

    public Vector2 CalculateFlocking(FieldEffect_Fish fish)
    {
        Vector2 result = new Vector2(0, 0);
        float weights = 0;
        
        foreach (FieldEffect_Fish f in _fishSchool)
        {
            if (!f.Visible)
            {
                continue;
            }

            // Visible fish contribute their target positions to a weighted average.
            weights += _fishWeight;
            result += f.TargetPosition * _fishWeight;
        }

        // DEBUG
        foreach ((Vector2 position, float weight, float range) attractor in _attractors)
        {
            GD.Print($"Attractor distance {(fish.TargetPosition - attractor.position).LengthSquared()} : {attractor.Item3}");
            // Range is compared against a squared distance, so it is itself in squared units; only
            // attractors inside it add their weighted position.
            if ((fish.TargetPosition - attractor.position).LengthSquared() < attractor.range)
            {
                weights += attractor.weight;
                result += attractor.position * attractor.weight;
                GD.Print("Attracted");
            }
        }

        result /= weights;
        return result;
    }

    public Vector2 LimitToBox(Vector2 position)
    {
        return new Vector2(Math.Clamp(position.X, 0, Size.X), Math.Clamp(position.Y, 0, Size.Y));
    }

    private Vector2 GetRandomPosition()
    {
        return new Vector2(Size.X * GD.Randf(), Size.Y * GD.Randf());
    }

    public List<FieldEffect_Fish> GetVisibleFish()
    {
        return _fishSchool.Where((fish) => fish.Visible).ToList();
    }

    public void Clear()
    {
        // With Count at zero, UpdateFishPool hides every instance.
        Count = 0;
        UpdateFishPool();
    }
    public void AddFish(int amount)
    {
        // A negative amount removes fish, with Count floored at zero.
        Count += amount;
        Count = Math.Max(0, Count);
        UpdateFishPool();
    }

}
