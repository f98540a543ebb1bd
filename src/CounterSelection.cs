using Godot;
using System;

public partial class CounterSelection : Control
{
	public event Action OnDiscardPressed;
	
	public string Title { get { return TitleLabel.Text; } set { TitleLabel.Text = value; } }
	[Export] public BaseButton Button { get; set; }
	[Export] public BaseButton CancelButton { get; set; }
	[Export] private OutlineRichTextLabel TitleLabel { get; set; }
	[Export] public Control CardPoint { get; set; }
	
	public override void _Ready()
	{
		base._Ready();

		// Confirm raises OnDiscardPressed; subscribe a handler before any press, since it is
		// invoked without a null check.
		Button.Pressed += () => OnDiscardPressed();
	}	

	/// <summary>
	/// Shows a picked counter on the panel where it stood on the board.
	/// </summary>
	public void AddCounter(Counter counter, Vector2 globalPosition, Vector2 size)
	{
		CardPoint.AddChild(counter);
		counter.GlobalPosition = globalPosition;
		counter.Size = size;
	}
}
