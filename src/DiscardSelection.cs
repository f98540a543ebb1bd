/*
 * Shows discard and effect text through two editor-assigned labels, and raises OnDiscardPressed
 * when the exported Button is pressed; CancelButton is exposed but not wired here.
 */
using Godot;
using System;


public partial class DiscardSelection : Control
{
	public event Action OnDiscardPressed;

	/// <summary>
	/// Reads and writes the label's Text directly, so the label must be assigned first.
	/// </summary>
	public string DiscardDescription
	{
		get { return DiscardDescriptionLabel.Text; }
		set { DiscardDescriptionLabel.Text = value; }
	}

	public string EffectDescription
	{
		get { return EffectDescriptionLabel.Text; }
		set { EffectDescriptionLabel.Text = value; }
	}

	[Export] public Button Button { get; set; }
	[Export] public Button CancelButton { get; set; }

	[Export] private OutlineRichTextLabel DiscardDescriptionLabel { get; set; }
	[Export] private OutlineRichTextLabel EffectDescriptionLabel { get; set; }

	public override void _Ready()
	{
		base._Ready();

		// Subscribes once in _Ready, so Button must already be assigned.
		Button.Pressed += () =>
		{
			OnDiscardPressed();
		};
	}
}
