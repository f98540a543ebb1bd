/*
 * A Label whose Text setter copies the text, and the size when MatchSize is set, onto every label
 * in EffectLabels. In the editor, _Process repeats this copy each frame.
 */
using Godot;
using System;

[Tool]
public partial class OutLineLabel : Label
{
	[Export] public bool MatchSize;
	[Export] public Godot.Collections.Array<Label> EffectLabels { get; set; }

	new public string Text
	{
		get => base.Text;
		set
		{
			// Returning early on an unchanged value avoids resyncing every effect label.
			if (base.Text == value)
			{
				return;
			}

			base.Text = value;
			UpdateDependencies();
		}
	}

	void UpdateDependencies()
	{
		if (EffectLabels == null)
		{
			return;
		}

		foreach (var label in EffectLabels)
		{
			label.Text = Text;
			if (MatchSize)
			{
				label.Size = this.Size;
			}
		}
	}

	public override void _Process(double delta)
	{
		if (Engine.IsEditorHint())
		{
			UpdateDependencies();
		}
	}
}
