/*
 * Keeps a child Label showing the slider's current value and places it over the grabber,
 * refreshing on _Ready and on every value change; UpdateLabelPosition converts the value to a
 * pixel offset from theme stylebox margins and the cached grabber width.
 */
using System;
using Godot;

public partial class LabelSlider : HSlider
{
	[Export] private Label _label;
	private int _grabberWidth;

	public override void _Ready()
	{
		if (_label == null)
		{
			// Without an exported label, the first child must be a Label.
			_label = GetChild<Label>(0) ?? throw new Exception("Failed to acquire label. -> \n" + this.GetHierarchy());
		}
		UpdateLabel();
		UpdateLabelPosition();
		var grabber = GetThemeIcon("grabber", "HSlider");
		_grabberWidth = grabber.GetWidth();
		
		base._Ready();
	}

	public override void _ValueChanged(double newValue)
	{
		UpdateLabel();
		UpdateLabelPosition();
		base._ValueChanged(newValue);
	}

	private void UpdateLabel()
	{
		if (_label == null)
		{
			return;
		}
		// "0.#" keeps at most one decimal, so 3.14 shows "3.1" and 2 shows "2".
		_label.Text = Value.ToString("0.#");
	}

	private void UpdateLabelPosition()
	{
		if (_label == null)
		{
			return;
		}
		var sliderStyleBox = GetThemeStylebox("slider", "HSlider");
		// Normalizes the value to 0..1; Min 0, Max 10, Value 2.5 gives 0.25.
		var valueAsPercent = (float) ((Value - MinValue) / (MaxValue - MinValue));
		// Width 200, zero margins, grabber 16: travel 184, left edge 46 at 0.25.
		var widthOfFullSlider = Size.X - sliderStyleBox.ContentMarginLeft - sliderStyleBox.ContentMarginRight - _grabberWidth;
		var positionOfHandlePivotPoint = sliderStyleBox.ContentMarginLeft + widthOfFullSlider * valueAsPercent;
		// Adds half the grabber, minus half the label width, to center it.
		positionOfHandlePivotPoint += _grabberWidth / 2f - _label.Size.X / 2f;

		_label.Position = new Vector2(positionOfHandlePivotPoint,
			Size.Y / 2f - _label.Size.Y / 2f );
	}

}
