/*
 * Plays several animated sprites as one effect and, when AutoDestroy is set, frees itself on the
 * first frame none of them is playing.
 */
using Godot;

public partial class VFX_StarExplosion : Node2D
{
	[Export] public AnimatedSprite2D[] AnimatedSprite2Ds;
	public bool AutoDestroy;

	public override void _Process(double delta)
	{
		if (AutoDestroy && !IsPlaying()) QueueFree();
	}

	public void PlayAnimation()
	{
		foreach (var animatedSprite2D in AnimatedSprite2Ds)
		{
			animatedSprite2D.Play();
		}
	}
	/// <summary>
	/// True if any sprite plays; an empty array gives false.
	/// </summary>
	public bool IsPlaying()
	{
		foreach (var animatedSprite2D in AnimatedSprite2Ds)
		{
			if (animatedSprite2D.IsPlaying()) return true;
		}
		return false;
	}
}
