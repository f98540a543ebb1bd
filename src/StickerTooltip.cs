/*
 * Tooltip source that builds custom tooltip controls. MakeCustomTooltip reads the tooltip text in
 * one of three ways. The upgrade flag wins over the proper flag, and both treat the text as JSON
 * for a sticker tooltip scene; otherwise the text is shown as plain rich text. Each scene is
 * loaded the first time it is needed and then kept in static fields shared by every instance.
 * Setting Invisible suppresses the tooltip by giving Godot empty text.
 */
using Godot;
using System.Text.Json;

public partial class StickerTooltip : TextureRect
{
	[Export] public bool UseProperScene = false;
	[Export] public bool UseUpgradeScene = false;

	/// <summary>
	/// Static caches shared by every instance, filled lazily by MakeCustomTooltip.
	/// </summary>
	private static PackedScene _defaultScene;
	private static PackedScene _emptyScene;
	private static PackedScene _properScene;
	private static PackedScene _upgradeScene;

	public bool Invisible = false;

	/// <summary>
	/// Godot shows no tooltip for empty text, so Invisible hides it without clearing TooltipText.
	/// </summary>
	public override string _GetTooltip(Vector2 atPosition)
	{
		return Invisible ? string.Empty : TooltipText;
	}

	public class UpgradeDataObject
	{
		public DataObject Original { get; set; }
		public DataObject Upgraded { get; set; }
	}
	public class DataObject
	{
		public string Label { get; set; }
		public string TypeLabel { get; set; }
		public string StickerIcon { get; set; }
		public bool IsHolo { get; set; }
		public bool IsGold { get; set; }
		public string SubLabel { get; set; }
		public string SubLabelType { get; set; }
		public string StickerLabel { get; set; }
		public string StickerTypeLabel { get; set; }
		public bool IsStickerHolo { get; set; }
		public bool IsStickerGold { get; set; }
		public string StickerSubLabel { get; set; }
		public string StickerSubLabelType { get; set; }
		public string[] Keywords { get; set; }
		public bool IsFree { get; set; }
	}

	public override GodotObject _MakeCustomTooltip(string forText)
	{
		return MakeCustomTooltip(forText, UseUpgradeScene, UseProperScene);
	}

	/// <summary>
	/// The static default for useProperScene is true, while instance calls pass the exported field,
	/// whose default is false.
	/// </summary>
	public static GodotObject MakeCustomTooltip(string forText, bool useUpgradeScene = false, bool useProperScene = true)
	{
		if (useUpgradeScene)
		{
			_upgradeScene ??= GD.Load<PackedScene>("res://Core/Tooltip/Tooltip_StickerUpgradePreview.tscn");
			var tooltip = _upgradeScene.Instantiate<Tooltip_Sticker_Upgrade>();

			// The text must be JSON whose property names match UpgradeDataObject; malformed JSON
			// makes the deserializer throw.
			var dataObject = JsonSerializer.Deserialize<UpgradeDataObject>(forText);
			tooltip.Initialize(dataObject);

			return tooltip;
		}

		if (useProperScene)
		{
			_properScene ??= GD.Load<PackedScene>("res://Core/Tooltip/Tooltip_Sticker.tscn");
			var tooltip = _properScene.Instantiate<Tooltip_Sticker>();

			var dataObject = JsonSerializer.Deserialize<DataObject>(forText);
			tooltip.Initialize(dataObject);

			return tooltip;
		}
        
		_defaultScene ??= GD.Load<PackedScene>("res://Core/Tooltip/Tooltip.tscn");
		var defaultTooltip = _defaultScene.Instantiate<Tooltip>();
		
		// Returning null lets Godot fall back to its built-in tooltip for this text.
		if (defaultTooltip.UseDefaultTooltipInstead) return null;

		defaultTooltip.RichTextLabel.Text = forText;

		return defaultTooltip;
	}
}
