using Godot;
using System;
using System.Collections;

public partial class Character : Node2D
{
	[Export]
	public AnimationPlayer AnimationPlayer;

	/// <summary>
	/// Animation names must match entries in AnimationPlayer's library exactly.
	/// </summary>
	[Export]
	public String Idle = "Character_Idle_Animation", PlayCard = "Character_PlayCard_Animation",
		Think = "Character_Think_Animation", Lost = "Character_Lost_Animation", Win = "Character_Win_Animation",
		Excited = "Character_Excited_Animation", Explain = "Character_1_Explain_Animation";

	public override void _Ready()
	{
		// Registers under the node's Name, so two characters with the same node name share one key
		// in the dialogue runner.
		DialogueRunner.RegisterDialogueAnimationPlayer(Name, AnimationPlayer);
	}

	/// <summary>
	/// Coroutine that yields once per step until the player stops; a looping animation keeps it
	/// waiting indefinitely.
	/// </summary>
	public IEnumerator WaitUntilAnimationHasCompleted()
	{
		if (AnimationPlayer == null)
		{
			GD.PrintErr("AnimationPlayer == null");
			yield break;
		}

		while (AnimationPlayer.IsPlaying()) yield return null;
	}

	/// <summary>
	/// Each Play_ method logs and swallows any exception, so a missing player or animation name
	/// never stops the caller.
	/// </summary>
	public void Play_Idle()
	{
		try
		{
			AnimationPlayer.Play(Idle);

		}
		catch (Exception e)
		{
			GD.PrintErr(e);
		}
	}

	public void Play_PlayCard()
	{
		try
		{
			AnimationPlayer.Play(PlayCard);

		}
		catch (Exception e)
		{
			GD.PrintErr(e);
		}
	}
	
	public void Play_Think()
	{
		try
		{
			AnimationPlayer.Play(Think);

		}
		catch (Exception e)
		{
			GD.PrintErr(e);
		}
	}
	
	public void Play_Lost()
	{
		try
		{
			AnimationPlayer.Play(Lost);

		}
		catch (Exception e)
		{
			GD.PrintErr(e);
		}
	}
	
	public void Play_Win()
	{
		try
		{
			AnimationPlayer.Play(Win);

		}
		catch (Exception e)
		{
			GD.PrintErr(e);
		}
	}
	
	public void Play_Excited()
	{
		try
		{
			AnimationPlayer.Play(Excited);

		}
		catch (Exception e)
		{
			GD.PrintErr(e);
		}
	}
	
	public void Play_Explain()
	{
		try
		{
			AnimationPlayer.Play(Explain);

		}
		catch (Exception e)
		{
			GD.PrintErr(e);
		}
	}
}
