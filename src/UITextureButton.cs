/*
 * Plays UI sounds through MusicManager: a press sound on click, and a hover sound on mouse entry
 * unless the button is disabled; _Ready connects the handlers.
 */
using Godot;

public partial class UITextureButton : TextureButton
{

    public void OnPressed()
	{
		MusicManager.PlaySound("UI_Press");
	}

    public void OnMouseExit()
	{
	}
    public void OnMouseEnter()
     {
        if (Disabled) return;
        MusicManager.PlaySound("UI_Hover");
    }
    public override void _Ready()
	{
		this.Pressed += OnPressed;
        this.MouseEntered += OnMouseEnter;
        this.MouseExited += OnMouseExit;
    }
}
