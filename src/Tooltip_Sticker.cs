/*
 * Fills a sticker tooltip from a data object and moves its enclosing popup panel to the scene
 * root. Initialize passes the sticker fields to the effect control and adds one keyword tooltip
 * per keyword. Independently, _Ready finds the nearest popup ancestor, reparents it to the root
 * with fresh 2D and 3D worlds, and applies an optional theme.
 */
using Godot;
using System.Linq;

public partial class Tooltip_Sticker : Control
{
	[Export] public Tooltip_Sticker_StickerEffect StickerEffect;
	[Export] public Control KeywordTooltipContainer;
	[Export] public Theme CustomTheme;
	public static PackedScene KeywordTooltipScene { get; set; }
	private PopupPanel _panel;

	public virtual void Initialize(StickerTooltip.DataObject data)
	{
		StickerEffect.Initialize(data.Label, data.IsHolo, data.IsGold, data.TypeLabel, data.SubLabel, data.SubLabelType, data.StickerIcon, data.StickerLabel, data.StickerTypeLabel, data.IsStickerHolo, data.IsStickerGold, data.StickerSubLabel, data.StickerSubLabelType, data.IsFree);
		// Null or empty keyword lists leave the container untouched.
		if (data.Keywords is not null && data.Keywords.Any())
		{
			// The keyword scene loads once, on first use by any instance, and is then shared
			// through the static property.
			if (KeywordTooltipScene is null) KeywordTooltipScene = GD.Load<PackedScene>("res://Core/Tooltip/Tooltip_Sticker_Keyword.tscn");
			foreach (var s in data.Keywords)
			{
				var inst = KeywordTooltipScene.Instantiate<KeywordTooltip>();
				inst.Initialize(s);
				KeywordTooltipContainer.AddChild(inst);
			}
			KeywordTooltipContainer.Visible = true;
		}
	}
	public override void _Ready()
	{
		// The next steps use the found panel unchecked, so this node needs a popup panel ancestor.
		_panel = FindPanel(this);

		var r = GetTree().Root;
		_panel.Reparent(r);
		_panel.World3D = new();
		_panel.World2D = new();

		if (CustomTheme is not null) _panel.Theme = CustomTheme;
	}

	private PopupPanel FindPanel(Node n)
	{
		if (n is PopupPanel p) return p;
		else
		{
			var par = n.GetParent();
			if (par is null) return null;
			else return FindPanel(par);
		}
	}
}
