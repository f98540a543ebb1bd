/*
 * Plays a press sound on every press and a hover sound when the mouse enters an enabled button;
 * _Ready connects the handlers.
 */
using Godot;

public partial class UIButton : Button
{
	public void OnPressed() {
		MusicManager.PlaySound("UI_Press");
	}
	
	public void OnMouseExit()
	{
	}
	
	public void OnMouseEnter()
	{
		if (this.Disabled) { return; }
		
		MusicManager.PlaySound("UI_Hover");
	}
	
	public override void _Ready()
	{
		this.Pressed += OnPressed;
		this.MouseEntered += OnMouseEnter;
		this.MouseExited += OnMouseExit;
	}
}
