/*
 * Shows an end-of-day label and a next-day label, then plays one animation in a coroutine and
 * invokes the caller's callback once it stops playing. The static IsEnabled flag is true only
 * while that coroutine waits on the animation.
 */
using Godot;
using System;
using System.Collections;

public partial class DayTransition : Control
{
	[Export]
	public AnimationPlayer AnimationPlayer;
	[Export]
	public Label NightLabel;
	[Export]
	public Label MorningLabel;

	public static bool IsEnabled { get; private set; }

	private readonly StringName _animationName = "DayTransition_Animation";

	public void Initialize(Action completed)
	{
		// The week rolls over on day 5 and every seventh day after it: day 12 gives (12 − 5) % 7 =
		// 0, so the next day is 1 in week + 1, while day 3 gives next day 4 in the same week.
		var isNextWeek = (RunInfo.Day >= 5) && ((RunInfo.Day - 5) % 7 == 0);
		var nextDay = isNextWeek ? 1 : (RunInfo.Day + 1) % 7;
		var nextDayWeek = isNextWeek ? RunInfo.Week + 1 : RunInfo.Week;

		var currentDay = RunInfo.Day % 7;


		NightLabel.Text = Utu.Tr("TRANSITION_ENDOFDAY", currentDay, RunInfo.Week);
		MorningLabel.Text = Utu.Tr("TRANSITION_DAY", nextDay, nextDayWeek);

		CoroutineRunner.Run(RunCoroutine(completed));
	}

	private IEnumerator RunCoroutine(Action completed)
	{
		IsEnabled = true;
		AnimationPlayer.Play(_animationName);
		while (AnimationPlayer.IsPlaying())
		{
			yield return null;
		}

		IsEnabled = false;

		completed?.Invoke();
	}
}
