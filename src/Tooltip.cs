/*
 * Detaches the nearest enclosing popup panel to the scene root with fresh 2D and 3D worlds,
 * applies an optional theme, and sets the label's normal and bold font sizes from the game
 * settings.
 */
using Godot;

public partial class Tooltip : MarginContainer
{
	[Export] public bool UseDefaultTooltipInstead;
	[Export] public RichTextLabel RichTextLabel;
	[Export] public Theme CustomTheme;
	public override void _Ready()
	{
		var panel = FindPanel(this);

		var r = GetTree().Root;
		panel.Reparent(r);
		panel.World3D = new();
		panel.World2D = new();

		if (CustomTheme is not null) panel.Theme = CustomTheme;

		//Default font sizes
		RichTextLabel.AddThemeFontSizeOverride(_normalFont, GameSettings.Instance.FontSize);
		RichTextLabel.AddThemeFontSizeOverride(_boldFont, GameSettings.Instance.FontSize);
	}

	private PopupPanel FindPanel(Node n)
	{
		// Checks the node itself first, then each ancestor in turn, and returns null only after
		// passing the root.
		if (n is PopupPanel p) return p;
		else
		{
			var par = n.GetParent();
			if (par is null) return null;
			else return FindPanel(par);
		}
	}

	private static readonly StringName _normalFont = "normal_font_size";
	private static readonly StringName _boldFont = "bold_font_size";
}
