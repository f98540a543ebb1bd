using System;
using System.Collections;
using Godot;

/// <summary>
/// Plays a flower effect's clips on its AnimationPlayer, named
/// "FieldEffect_&lt;id&gt;_&lt;Grow|Idle|Bloom|Remove|Prickly&gt;_Animation", where the id is the flower node's name.
/// </summary>
public class FlowerVfx
{
	/// <summary>
	/// Only a reference is held; the node name is read again at each clip.
	/// </summary>
	private readonly Node _flower;

	public FlowerVfx(Node flower)
	{
		_flower = flower;
	}

	public IEnumerator Play()
	{
		yield return PlayClip("Grow");
		// Idle is started but not awaited, so Play finishes as soon as Grow does.
		_flower.GetNode<AnimationPlayer>("AnimationPlayer").Play($"FieldEffect_{_flower.Name}_Idle_Animation");
	}

	public IEnumerator Remove(Counter.FlowerRemoveType removeType)
	{
		yield return PlayClip(removeType switch
		{
			Counter.FlowerRemoveType.Bloom => "Bloom",
			Counter.FlowerRemoveType.Removed => "Remove",
			Counter.FlowerRemoveType.Prickly => "Prickly",
			_ => throw new ArgumentOutOfRangeException()
		});
		// Detached at once so it leaves the tree now; QueueFree alone waits for the frame's end. A
		// parentless flower skips this.
		_flower.GetParent()?.RemoveChild(_flower);
		_flower.QueueFree();
	}

	private IEnumerator PlayClip(string action)
	{
		var animationPlayer = _flower.GetNode<AnimationPlayer>("AnimationPlayer");
		// Read per clip, so a game speed change takes effect at the next clip.
		animationPlayer.SpeedScale = GameSettings.Instance.GameSpeed;
		animationPlayer.Play($"FieldEffect_{_flower.Name}_{action}_Animation");
		while (animationPlayer.IsPlaying())
		{
			yield return null;
		}
	}
}

public static class FlowerVfxExtensions
{
	public static FlowerVfx AsVfx(this Node flower) => new FlowerVfx(flower);
}
