/*
 * Editor-tool control that draws a shadow beneath a sticker texture. OnStickerShadowDrag lifts the
 * texture 20 pixels and turns on drag mode. While dragging, every transform change moves the
 * shadow sideways, away from the screen centre. OnStickerShadowDrop lowers the texture and resets
 * the shadow.
 */
using Godot;

[Tool]
public partial class StickerShadow : Control
{
	[Export] private TextureRect _shadow;
	[Export] private TextureRect _textureRect;
	private bool _isDragging = false;

	public override void _Ready()
	{
		if (Engine.IsEditorHint())
		{
			return;
		}
		// The shadow rests one pixel right of and below the texture.
		_shadow.Position = _textureRect.Position + new Vector2(1f, 1f);
	}

	public override void _Notification(int what)
	{
		if (!Visible)
		{
			return;
		}
		if (Engine.IsEditorHint())
		{
			return;
		}

		if (what == NotificationTransformChanged && _isDragging)
		{
			OffsetShadow();
		}
	}

	private void OffsetShadow()
	{
		var halfScreen = GetViewportRect().Size / 2;
		// Example: viewport width 1000 gives half 500; at X 750 the difference is 250, the weight
		// is 0.5, the target is -20, and the shadow goes to x -10.
		var difference = GlobalPosition.X - halfScreen.X;
		
		// we want to go from 0 to 20 the further it is from the center
		var xPos = Mathf.Lerp(0, -Mathf.Sign(difference) * 20, Mathf.Abs(difference / halfScreen.X));

		_shadow.Position = new Vector2(xPos, _shadow.Position.Y);
	}

	public void OnStickerShadowDrag()
	{
		_isDragging = true;
		// Drag and drop each move the texture by 20 and must come in pairs, or the offset builds
		// up.
		_textureRect.Position = _textureRect.Position with { Y = _textureRect.Position.Y - 20 };
	}

	public void OnStickerShadowDrop()
	{
		_isDragging = false;
		_textureRect.Position = _textureRect.Position with { Y = _textureRect.Position.Y + 20 };
		// Also undoes the sideways shift made while dragging.
		_shadow.Position = _textureRect.Position + new Vector2(1f, 1f);
	}
}
