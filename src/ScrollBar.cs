/*
 * Turns mouse wheel presses into horizontal steps of Step, except while a sticker is dragged, and
 * tracks whether a step recently moved the value. Each frame _Process compares the last move time
 * with a millisecond window and raises ScrolledRecentlyValueChanged only when the flag flips.
 */
using Godot;
using System;


//I need this to know if the mouse was recently scrolling


[Tool]
public partial class ScrollBar : HScrollBar
{
	[Export]
	private float _milliSecondsToBeConsideredScrolledRecently = 50;

	private ulong _lastTimeScrolled = 0;

	public bool IsScrolledRecently
	{
		get; private set;
	}
	public bool IsNearEdge { get; private set; }
	public event Action<bool> ScrolledRecentlyValueChanged;

	public override void _Input(InputEvent @event)
	{
		if(!Sticker.AStickerIsBeingDragged)
		if (@event is InputEventMouseButton emb && emb.Pressed && emb.ButtonIndex == MouseButton.WheelUp)
		{
			StepLeft();
		}
		if(!Sticker.AStickerIsBeingDragged)
		if (@event is InputEventMouseButton emb2 && emb2.Pressed && emb2.ButtonIndex == MouseButton.WheelDown)
		{
			StepRight();
		}
	}

	public void StepRight()
	{
		DoStep(Step);
	}

	public void StepLeft()
	{
		DoStep(-Step);
	}

	private void DoStep(double value)
	{
		if (double.IsNaN(Value))
		{
			Value = MinValue;
		}
		var originalValue = Mathf.Clamp(Value, MinValue, MaxValue);
		Value = Mathf.Clamp(Value + value, MinValue, MaxValue);

		// A step that leaves the clamped value unchanged means the bar sits at MinValue or
		// MaxValue, so IsNearEdge is set instead of refreshing the timestamp.
		if (Math.Abs(Value - originalValue) > double.Epsilon)
		{
			_lastTimeScrolled = Time.GetTicksMsec();
			IsNearEdge = false;
		}
		else
		{
			IsNearEdge = true;
		}
	}

	public override void _Process(double delta)
	{
		// With the default 50 ms window, a move at 1000 ms counts as recent until 1050 ms.
		var isScrolledRecently = _lastTimeScrolled + _milliSecondsToBeConsideredScrolledRecently > Time.GetTicksMsec();
		if (isScrolledRecently != IsScrolledRecently)
		{
			IsScrolledRecently = isScrolledRecently;
			ScrolledRecentlyValueChanged?.Invoke(IsScrolledRecently);
		}
    }
}
