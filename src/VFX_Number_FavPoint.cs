/*
 * Shows the favour point count on several labels and animates changes to it. AddPoint,
 * DestroyPoint and DestroyAllPoints first change FavCollection, then the play methods copy its
 * Count into every label and restart the matching clip, so the new number is shown before the
 * animation runs. Callers run these as coroutines and either wait for the whole clip or only for
 * ShortAnimationTime.
 */
using System.Collections;
using System.Collections.Generic;
using Godot;

public partial class VFX_Number_FavPoint : Node2D
{
	[Export] private string _decreaseNumber = "VFX_Number_FavPoint_DecreaseNumber_Animation";
	[Export] private string _disappearAnimation = "VFX_Number_FavPoint_Disappear_Animation";
	[Export] private string _increaseNumber = "VFX_Number_FavPoint_IncreaseNumber_Animation";

	public FavPointDataCollection FavCollection = new FavPointDataCollection();
	[Export] public Godot.Collections.Array<Label> NumberLabels;
	[Export] public AnimationPlayer AnimationPlayer;
	/// <summary>
	/// Seconds a caller waits when it does not wait for the full animation; the clip keeps playing
	/// afterwards.
	/// </summary>
	[Export] public float ShortAnimationTime { get; set; }

	public IEnumerator AddPoint(FavPointData point, bool skipAnimation, bool waitForFullAnimation)
	{
		FavCollection.AddPoint(point);
		if (!skipAnimation)
			yield return Play_IncreaseNumber(waitForFullAnimation);
	}

	public IEnumerator DestroyPoint(bool skipAnimation, bool waitForFullAnimation)
	{
		FavCollection.DestroyPoint();
		if (!skipAnimation)
			yield return Play_DecreaseNumber(waitForFullAnimation);
	}

	public override void _Ready()
	{
        AnimationPlayer.SpeedScale = GameSettings.Instance.GameSpeed;
		foreach (var numberLabel in NumberLabels)
		{
			// At ready the labels show the current count with no animation.
			numberLabel.Text = FavCollection.Count.ToString();
		}
	}

	public IEnumerator DestroyAllPoints()
	{
		FavCollection.Clear();
		// Always animates and waits for the whole clip, with no option to skip.
		yield return Play_DecreaseNumber();
	}

	public IEnumerator Play_IncreaseNumber(bool waitForFullAnimation = true)
	{
		foreach (var numberLabel in NumberLabels)
		{
			numberLabel.Text = FavCollection.Count.ToString();
		}
		AnimationPlayer.SpeedScale = GameSettings.Instance.GameSpeed;
		// Stopping first makes a clip that is already running start again from its beginning.
		AnimationPlayer.Stop();
		AnimationPlayer.Play(_increaseNumber);
		if (!waitForFullAnimation)
		{
			yield return new WaitForSeconds(ShortAnimationTime, true);
			yield break;
		}
        // Yields once per frame until the clip ends.
        while (AnimationPlayer.IsPlaying())
        {
            yield return null;
        }
    }

	public void Play_Disappear()
	{
        AnimationPlayer.SpeedScale = GameSettings.Instance.GameSpeed;
		AnimationPlayer.Play(_disappearAnimation);
	}

	public IEnumerator Play_DecreaseNumber(bool waitForFullAnimation = true)
	{
		foreach (var numberLabel in NumberLabels)
		{
			numberLabel.Text = FavCollection.Count.ToString();
		}
		// Same restart order as the increase path, so repeated decreases each replay the clip.
		AnimationPlayer.Stop();
		AnimationPlayer.Play(_decreaseNumber);
		if (!waitForFullAnimation)
		{
			yield return new WaitForSeconds(ShortAnimationTime, true);
			yield break;
		}
        while (AnimationPlayer.IsPlaying())
        {
            yield return null;
        }
	}
}
