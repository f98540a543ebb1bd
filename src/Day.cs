/*
 * Marks a weekday slot as upcoming, past, today or boss by showing just one of four child
 * controls, picked by the state given to Initialize.
 */
using Godot;

/// <summary>
/// One weekday slot of the top bar's week strip.
/// </summary>
public partial class Day : Control
{
	[Export]
	private Control _upcoming;
	[Export]
	private Control _past;
	[Export]
	private Control _today;
	[Export]
	private Control _boss;

	public EState State { get; private set; }

	public void Initialize(EState state)
	{
		State = state;
		// All four flags are set on every call, so re-initializing also hides the previous state's
		// control.
		_upcoming.Visible = state == EState.Upcoming;
		_past.Visible     = state == EState.Past;
		_today.Visible    = state == EState.Today;
		_boss.Visible     = state == EState.Boss;
	}

	public enum EState
	{
		Upcoming,
		Past,
		Today,
		Boss,
	}
}
