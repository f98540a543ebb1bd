/*
 * Shows a non-editable copy of the run's sticker book in place of a scene placeholder, and raises
 * Pressed when the left mouse button is released while the cursor is over this control.
 */
using Godot;

public partial class StickerBookView : Control
{
	[Export]
	private StickerBook _stickerBook;

	public bool IsHovered { get; private set; }

	public event System.Action Pressed;

	public override void _Ready()
	{
		Connect(Control.SignalName.MouseEntered, new Callable(this, nameof(OnMouseEntered)));
		Connect(Control.SignalName.MouseExited, new Callable(this, nameof(OnMouseExited)));
	}

	public void Initialize()
	{
		// The placeholder's node data is captured before it is freed and then applied to the copy.
		NodeData newStickerBookNodeData = _stickerBook.CreateNodeData();

		_stickerBook.GetParent()?.RemoveChild(_stickerBook);
		_stickerBook.QueueFree();

		var copiedStickerBook = RunInfo.StickerBook.CreateCopy();
		copiedStickerBook.SetNodeData(newStickerBookNodeData, false);

		copiedStickerBook.SetEditMode(false, true);
	}

	private void OnMouseEntered()
	{
		IsHovered = true;
	}
	
	private void OnMouseExited()
	{
		IsHovered = false;
	}

	public override void _Input(InputEvent @event)
	{
		if (IsHovered == false)
		{
			return;
		}

		// Fires on release rather than press; marking the event handled stops other nodes from
		// also receiving this click.
		if (@event is InputEventMouseButton { Pressed: false, ButtonIndex: MouseButton.Left })
		{
			GetViewport().SetInputAsHandled();
			Pressed?.Invoke();
		}
	}
}
