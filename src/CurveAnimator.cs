/*
 * Moves Control or Node2D nodes each frame from where a run started toward a fixed point or
 * another node, shaping path and scale with four Curves sampled at a normalized progress T.
 * Animate registers or rewinds one CurveObject per node. _Process advances each entry and writes
 * position and scale back. The query methods report progress per node against named checkpoints.
 */
using System;
using System.Collections.Generic;
using Godot;

[GlobalClass, Icon("res://EditorIcons/CurveAnimator.svg")]
public partial class CurveAnimator : Node
{
	[Export] public double AnimationLength = 1f;
	[Export] public Curve CurveX;
	[Export] public Curve CurveY;
	[Export] public Curve CurveScaleX;
	[Export] public Curve CurveScaleY;
	[Export] public bool Centralized = true;
	[Export] public CurveCheckpoint[] Checkpoints;

	/// <summary>
	/// True after Stop or once no entry advanced; _Process then does nothing, so Stop freezes nodes
	/// mid-run without resetting T.
	/// </summary>
	private bool _stopped = true;
	
	/// <summary>
	/// Holds at most one entry per node, because every Animate overload rewinds a found entry
	/// instead of adding another.
	/// </summary>
	private List<CurveObject> _animatedObjects = new List<CurveObject>();
	/// <summary>
	/// A tracked node restarts at T 0 from its current global position. Clearing Target makes the
	/// fixed point win in GetTargetPosition.
	/// </summary>
	public CurveObject Animate(Control node, Vector2 target, double animationSpeed = 1f, Action onFinished = null, double tOffset = 0f)
	{
		_stopped = false;
		foreach (var animatedObject in _animatedObjects)
		{
			if (animatedObject is CurveObject_Control controlObject && controlObject.Node == node)
			{
				controlObject.Target = null;
				controlObject.StaticTarget = target;
				controlObject.T = 0;
				controlObject.AnimationSpeed = animationSpeed;
				controlObject.StartPosition = node.GlobalPosition;
				controlObject.Checkpoints = Checkpoints;
				controlObject.OnFinished = onFinished;
				return controlObject;
			}
		}
		var newObject = new CurveObject_Control()
		{
			Node = node,
			Target = null,
			StaticTarget = target,
			T = 0,
			AnimationSpeed = animationSpeed,
			StartPosition = node.GlobalPosition,
			Checkpoints = Checkpoints,
			OnFinished = onFinished,
		};
		_animatedObjects.Add(newObject);
		return newObject;
	}
	
	/// <summary>
	/// The target's position is read every frame, so a moving target is followed until T reaches 1.
	/// </summary>
	public CurveObject Animate(Control node, Control target, double animationSpeed = 1f, Action onFinished = null, double tOffset = 0f)
	{
		_stopped = false;
		foreach (var animatedObject in _animatedObjects)
		{
			if (animatedObject is CurveObject_Control controlObject && controlObject.Node == node)
			{
				controlObject.Target = target;
				controlObject.T = 0;
				controlObject.AnimationSpeed = animationSpeed;
				controlObject.StartPosition = node.GlobalPosition;
				controlObject.Checkpoints = Checkpoints;
				controlObject.OnFinished = onFinished;
				return controlObject;
			}
		}
		var newObject = new CurveObject_Control()
		{
			Node = node,
			Target = target,
			T = 0,
			AnimationSpeed = animationSpeed,
			StartPosition = node.GlobalPosition,
			Checkpoints = Checkpoints,
			OnFinished = onFinished,
		};
		_animatedObjects.Add(newObject);
		return newObject;
	}
	
	public CurveObject Animate(Node2D node, Node2D target, double animationSpeed = 1f, Action onFinished = null)
	{
		_stopped = false;
		foreach (var animatedObject in _animatedObjects)
		{
			if (animatedObject is CurveObject_Node2D node2DObject && node2DObject.Node == node)
			{
				node2DObject.Target = target;
				node2DObject.T = 0;
				node2DObject.AnimationSpeed = animationSpeed;
				node2DObject.StartPosition = node.GlobalPosition;
				node2DObject.Checkpoints = Checkpoints;
				node2DObject.OnFinished = onFinished;
				return node2DObject;
			}
		}

		var newObject = new CurveObject_Node2D()
		{
			Node = node,
			Target = target,
			T = 0,
			AnimationSpeed = animationSpeed,
			StartPosition = node.GlobalPosition,
			Checkpoints = Checkpoints,
			OnFinished = onFinished,
		};
		_animatedObjects.Add(newObject);
		return newObject;
	}

	public void Stop()
	{
		_stopped = true;
	}
	
	public override void _Process(double delta)
	{
		if (_stopped) return;
		var newStopped = false;
		// Removing backwards keeps the indexes of unvisited entries valid.
		for (var i = _animatedObjects.Count - 1; i >= 0; i--)
		{
			if (!IsInstanceValid(_animatedObjects[i].GetNode()))
			{
				_animatedObjects.RemoveAt(i);
			}
		}
		// Iterates a copy so an OnFinished callback that calls Animate and adds an entry does not
		// break enumeration.
		foreach (var animatedObject in _animatedObjects.ToArray())
		{
			if (!animatedObject.IsAnimating()) continue;
			newStopped = true;
			
			//Update
			if (AnimationLength <= double.Epsilon) animatedObject.T = 1;
			else animatedObject.T += delta * GameSettings.Instance.GameSpeed * animatedObject.AnimationSpeed / AnimationLength;
			// Progress grows by delta times GameSpeed times AnimationSpeed over AnimationLength:
			// delta 0.5, speeds 1 and length 2 give 0.25. The callback runs before clamping and
			// before the final pose; if it restarts this node, T is 0 again and this frame shows
			// the new start.
			if (animatedObject.T >= 1) animatedObject.OnFinished?.Invoke();
			animatedObject.T = Mathf.Min(1, animatedObject.T);
			// Each axis interpolates with its own factor: start x 100, target x 300, factor 0.5
			// gives 200. Factors above 1 overshoot.
			var xFactor = CurveX.SampleBaked((float)animatedObject.T);
			var yFactor = CurveY.SampleBaked((float)animatedObject.T);
			var xPosition = animatedObject.StartPosition.X + (animatedObject.GetTargetPosition(Centralized).X - animatedObject.StartPosition.X) * xFactor;
			var yPosition = animatedObject.StartPosition.Y + (animatedObject.GetTargetPosition(Centralized).Y - animatedObject.StartPosition.Y) * yFactor;
			
			var scaleXFactor = CurveScaleX.SampleBaked((float)animatedObject.T);
			var scaleYFactor = CurveScaleY.SampleBaked((float)animatedObject.T);
			
			// Curve values become the absolute scale, not a multiple of the node's own scale.
			animatedObject.SetNodeScale(new Vector2(scaleXFactor, scaleYFactor));
			animatedObject.SetNodePosition(new Vector2(xPosition, yPosition));
		}
		// Stays running if any entry was still animating when this frame began, so the flag turns
		// off one frame after the last entry finishes.
		_stopped = !newStopped;
	}

	public bool IsAnimating(Node node)
	{
		foreach (var animatedObject in _animatedObjects)
		{
			if (animatedObject.GetNode() == node) return animatedObject.IsAnimating();
		}

		return false;
	}

	/// <summary>
	/// Reads the animator's current Checkpoints rather than the entry's copy. An unknown name logs
	/// an error and counts as completed, while an untracked node gives false.
	/// </summary>
	public bool IsCheckpointCompleted(Node node, string name)
	{
		foreach (var animatedObject in _animatedObjects)
		{
			if (animatedObject.GetNode() != node) continue;
			foreach (var checkpoint in Checkpoints)
			{
				if(checkpoint.Name == name) return checkpoint.T <= animatedObject.T;
			}

			GD.PrintErr($"No animation checkpoint for {node.Name} found with name {name}.");
			return true;
		}
		return false;
	}

	public bool IsAnimating() => !_stopped;
}

public abstract class CurveObject
{
	/// <summary>
	/// Normalized progress, clamped to 1 by _Process, so a checkpoint T above 1 is never reached.
	/// </summary>
	public double T;
	public Vector2 StartPosition;
	public double AnimationSpeed = 1f;
	public CurveCheckpoint[] Checkpoints;
	public Action OnFinished;
	public abstract Vector2 GetNodePosition();
	public abstract void SetNodePosition(Vector2 position);
	public abstract Node GetNode();
	public abstract void SetNodeScale(Vector2 position);
	public abstract Vector2 GetTargetPosition(bool centerControl);
	public bool IsAnimating() => T < 1;
	/// <summary>
	/// Uses the array stored on the entry when its run began.
	/// </summary>
	public bool IsCheckpointCompleted(string name)
	{
		foreach (var checkpoint in Checkpoints)
		{
			if(checkpoint.Name == name) return checkpoint.T <= T;
		}

		GD.PrintErr($"No animation checkpoint for {GetNode().Name} found with name {name}.");
		return true;
	}
}

public class CurveObject_Control : CurveObject
{
	public Control Node;
	public Control Target;
	public Vector2 StaticTarget;

	public override Node GetNode() => Node;
	public override Vector2 GetNodePosition() => Node.GlobalPosition;
	/// <summary>
	/// A Control's GlobalPosition is its top-left corner, so subtracting half its Size puts the
	/// node's center there: size 40×20 shifts by (20, 10). StaticTarget is used as given.
	/// </summary>
	public override Vector2 GetTargetPosition(bool centerControl) => Target != null ? Target.GlobalPosition - (centerControl ? Node.Size/2 : Vector2.Zero) : StaticTarget;
	public override void SetNodePosition(Vector2 position) => Node.GlobalPosition = position;
	public override void SetNodeScale(Vector2 scale) => Node.Scale = scale;
}

public class CurveObject_Node2D : CurveObject
{
	public Node2D Node;
	public Node2D Target;
	public Vector2 StaticTarget;

	public override Node GetNode() => Node;
	public override Vector2 GetNodePosition() => Node.GlobalPosition;
	public override Vector2 GetTargetPosition(bool centerControl) => Target != null ? Target.GlobalPosition : StaticTarget;
	public override void SetNodePosition(Vector2 position) => Node.GlobalPosition = position;
	public override void SetNodeScale(Vector2 scale) => Node.Scale = scale;
}
