/*
 * Plays a press sound on any mouse button press and a hover sound on mouse entry, wiring these
 * handlers in _Ready.
 */
using Godot;

public partial class InteractableControl : Control
{
	public void OnPressed(InputEvent @event)
	{
		if(@event is InputEventMouseButton emb && emb.Pressed)
		MusicManager.PlaySound("UI_Press");
	}

	public  void OnMouseExit()
	{

	}

	public void OnMouseEnter()
	{
		MusicManager.PlaySound("UI_Hover");
	}

    public override void _Ready()
	{
		GuiInput += OnPressed;
		MouseEntered += OnMouseEnter;
		MouseExited += OnMouseExit;
    }
}
