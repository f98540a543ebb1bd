/*
 * Fills a tooltip panel with text for an item and for a sticker on it, and shows only the sections
 * that have text. _Ready sets the font size of the main label and sub label once. Initialize then
 * writes every label, hides the blank sections, picks at most one edge style and queues
 * DeferredFitContent for idle time. The exported nodes must be assigned before either method runs.
 */
using Godot;

[Tool]
public partial class Tooltip_Sticker_StickerEffect : PanelContainer
{
	/// <summary>
	/// Cached StringName theme keys, so each font-size override call does not build a new name from
	/// a string.
	/// </summary>
	private static readonly StringName _normalFont = "normal_font_size";
	private static readonly StringName _boldFont = "bold_font_size";

	[Export] public Control EdgeHolo;
	[Export] public Control EdgeGold;
	[Export] public RichTextLabel Label;
	[Export] public Control TypeMarginContainer;
	[Export] public RichTextLabel TypeLabel;
	[Export] public Control SubLabelContainer;
	[Export] public RichTextLabel SubLabel;
	[Export] public Control SubLabelTypeContainer;
	[Export] public RichTextLabel SubLabelTypeLabel;
	[Export] public Control StickerIconMarginContainer;
	[Export] public RichTextLabel StickerIconLabel;
	[Export] public Control StickerMarginContainer;
	[Export] public RichTextLabel StickerLabel;
	[Export] public Control StickerTypeMarginContainer;
	[Export] public RichTextLabel StickerTypeLabel;
	[Export] public Control StickerSubLabelContainer;
	[Export] public RichTextLabel StickerSubLabel;
	[Export] public Control StickerSubLabelTypeMarginContainer;
	[Export] public RichTextLabel StickerSubLabelTypeLabel;
	[Export] public Control Free;

	public override void _Ready()
	{
		// Falls back to size 27 when GameSettings.Instance is null, which can happen when this
		// [Tool] script runs in the editor. Only Label and SubLabel get these overrides, so the
		// other labels keep their theme sizes.
		Label.AddThemeFontSizeOverride(_normalFont, GameSettings.Instance != null ? GameSettings.Instance.FontSize : 27);
		Label.AddThemeFontSizeOverride(_boldFont, GameSettings.Instance != null ? GameSettings.Instance.FontSize : 27);
		SubLabel.AddThemeFontSizeOverride(_normalFont, GameSettings.Instance != null ? GameSettings.Instance.FontSize : 27);
		SubLabel.AddThemeFontSizeOverride(_boldFont, GameSettings.Instance != null ? GameSettings.Instance.FontSize : 27);
	}

	public void Initialize(string label,
	 bool isHolo,
	 bool isGold,
	 string typeLabel,
	 string sublabel,
	 string subLabelType,
	 string stickerIcon,
	 string stickerLabel,
	 string stickerTypeLabel,
	 bool isStickerHolo,
	 bool isStickerGold,
	 string stickerSubLabel,
	 string stickerSubLabelType,
	 bool isFree)
	{
		// isStickerHolo and isStickerGold have no effect here; only the item's own edge flags are
		// read below.
		Label.Text = label;
		TypeLabel.Text = typeLabel;
		SubLabel.Text = sublabel;
		SubLabelTypeLabel.Text = subLabelType;
		StickerIconLabel.Text = stickerIcon;
		StickerLabel.Text = stickerLabel;
		StickerTypeLabel.Text = stickerTypeLabel;
		StickerSubLabel.Text = stickerSubLabel;
		StickerSubLabelTypeLabel.Text = stickerSubLabelType;
		// A section shows only when its text has at least one non-whitespace character, so both
		// null and "  " hide the container.
		TypeMarginContainer.Visible = !string.IsNullOrEmpty(TypeLabel.Text) && !string.IsNullOrWhiteSpace(TypeLabel.Text);
		SubLabelContainer.Visible = !string.IsNullOrEmpty(SubLabel.Text) && !string.IsNullOrWhiteSpace(SubLabel.Text);
		SubLabelTypeContainer.Visible = !string.IsNullOrEmpty(SubLabelTypeLabel.Text) && !string.IsNullOrWhiteSpace(SubLabelTypeLabel.Text);
		StickerIconMarginContainer.Visible = !string.IsNullOrEmpty(StickerIconLabel.Text) && !string.IsNullOrWhiteSpace(StickerIconLabel.Text);
		StickerMarginContainer.Visible = !string.IsNullOrEmpty(StickerLabel.Text) && !string.IsNullOrWhiteSpace(StickerLabel.Text);
		StickerTypeMarginContainer.Visible = !string.IsNullOrEmpty(StickerTypeLabel.Text) && !string.IsNullOrWhiteSpace(StickerTypeLabel.Text);
		StickerSubLabelContainer.Visible = !string.IsNullOrEmpty(StickerSubLabel.Text) && !string.IsNullOrWhiteSpace(StickerSubLabel.Text);
		StickerSubLabelTypeMarginContainer.Visible = !string.IsNullOrEmpty(StickerSubLabelTypeLabel.Text) && !string.IsNullOrWhiteSpace(StickerSubLabelTypeLabel.Text);
		Free.Visible = isFree;
		EdgeGold.Visible = isGold;
		// Gold takes priority over holo. With isGold and isHolo both true, only EdgeGold is
		// visible; holo shows only when isGold is false.
		EdgeHolo.Visible = !EdgeGold.Visible && isHolo;
		// CallDeferred runs DeferredFitContent at idle time, after the texts and visibility above
		// have all been set.
		CallDeferred(MethodName.DeferredFitContent);
	}

	private void DeferredFitContent()
	{
		// With FitContent on, each label's minimum height follows its text, so the panel can
		// resize to fit the new content.
		Label.FitContent = true;
		TypeLabel.FitContent = true;
		SubLabel.FitContent = true;
		SubLabelTypeLabel.FitContent = true;
		StickerIconLabel.FitContent = true;
		StickerLabel.FitContent = true;
		StickerTypeLabel.FitContent = true;
		StickerSubLabel.FitContent = true;
		StickerSubLabelTypeLabel.FitContent = true;
	}
}
