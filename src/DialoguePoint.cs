/*
 * Registers this control's global position, read once when ready, and its text box override with
 * DialogueRunner under CharacterName.
 */
using Godot;

public partial class DialoguePoint : Control
{
    [Export]
    public string CharacterName;
    [Export]
    public string TextBoxOverride;

    public override void _Ready()
    {
        DialogueRunner.RegisterDialoguePosition(CharacterName, GlobalPosition, TextBoxOverride);
    }
}
