/*
 * Holds editor-assigned references to the main menu's buttons, dimming panel and new-run
 * confirmation popup; the class has no logic of its own and [Tool] lets it run in the editor.
 */
using Godot;
using Steamworks;

[Tool]
public partial class MainMenu : Control
{
    [Export] public NewGameButton NewGame;
    [Export] public Button Continue;
    [Export] public Button Tutorial;
    [Export] public Button Feedback;
    [Export] public Button EarlyAccess;
    [Export] public Button Credits;
    [Export] public Button Collections;
    [Export] public SettingsButton Settings;
    [Export] public ExitButton Exit;
    [Export] public Control DarkenPanel;
    [Export] public PopupBox_Forfeit NewRunConfirmationPopup;
}
