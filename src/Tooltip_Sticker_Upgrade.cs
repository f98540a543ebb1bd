using Godot;
using System.Linq;

/// <summary>
/// Sticker tooltip that shows the sticker before and after an upgrade, with the keywords the
/// upgrade adds after the original ones.
/// </summary>
public partial class Tooltip_Sticker_Upgrade : Tooltip_Sticker
{
	[Export] public Tooltip_Sticker_StickerEffect UpgradedStickerEffect;

	public void Initialize(StickerTooltip.UpgradeDataObject data)
	{
		Initialize(data.Original);

		var upgraded = data.Upgraded;
		UpgradedStickerEffect.Initialize(upgraded.Label, upgraded.IsHolo, upgraded.IsGold, upgraded.TypeLabel, upgraded.SubLabel, upgraded.SubLabelType, upgraded.StickerIcon, upgraded.StickerLabel, upgraded.StickerTypeLabel, upgraded.IsStickerHolo, upgraded.IsStickerGold, upgraded.StickerSubLabel, upgraded.StickerSubLabelType, upgraded.IsFree);
		if (upgraded.Keywords is not null && upgraded.Keywords.Any())
		{
			if (KeywordTooltipScene is null) KeywordTooltipScene = GD.Load<PackedScene>("res://Core/Tooltip/Tooltip_Sticker_Keyword.tscn");
			foreach (var s in upgraded.Keywords)
			{
				var inst = KeywordTooltipScene.Instantiate<KeywordTooltip>();
				inst.Initialize(s);
				KeywordTooltipContainer.AddChild(inst);
			}
			KeywordTooltipContainer.Visible = true;
		}
	}
}
