/*
 * A tooltip explaining one keyword, with translated title and description, label font sizes taken
 * from the game settings, and a minimum size copied from another control.
 */
using Godot;

public partial class KeywordTooltip : Control
{
	[Export]
	public RichTextLabel KeywordLabel;
	[Export]
	public RichTextLabel ContentLabel;
	[Export]
	public Control SyncSizeTo;
	
	private static readonly StringName _normalFont = "normal_font_size";
	private static readonly StringName _boldFont = "bold_font_size";

    public override void _Ready()
	{
		UpdateFontSize();
	}

	public void Initialize(string keyword)
	{
		// The keyword is placed inside the translation keys, e.g. "X" gives KEYWORDTOOLTIP_X_TITLE
		// and KEYWORDTOOLTIP_X_DESCRIPTION.
		KeywordLabel.Text = Utu.Tr($"KEYWORDTOOLTIP_{keyword}_TITLE");
		ContentLabel.Text = Utu.Tr($"KEYWORDTOOLTIP_{keyword}_DESCRIPTION");
		
		// Deferred so SyncSizeTo can first lay out the new text before its size is copied.
		CallDeferred(MethodName.UpdateSize);
	}


	public override void _Notification(int what)
	{
		// Reapplies sizes when the font-size setting changes after _Ready.
		if(what == UtuNotifications.FontSizeChanged)
		{
			UpdateFontSize();
		}
	}

	private void UpdateFontSize()
	{
		KeywordLabel.AddThemeFontSizeOverride(_normalFont, GameSettings.Instance.FontSize);
		KeywordLabel.AddThemeFontSizeOverride(_boldFont, GameSettings.Instance.FontSize);
		ContentLabel.AddThemeFontSizeOverride(_normalFont, GameSettings.Instance.FontSize);
		ContentLabel.AddThemeFontSizeOverride(_boldFont, GameSettings.Instance.FontSize);
	}

	private void UpdateSize()
	{
		CustomMinimumSize = SyncSizeTo.Size;
	}
}
