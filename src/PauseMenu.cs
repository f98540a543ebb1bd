/*
 * Runs the in-game pause menu: on ready it pauses the scene tree while keeping itself processing,
 * wires its buttons, and loads game speed and the card-continue option from GameSettings.Instance.
 * Setting changes are saved and broadcast to the whole tree as notifications, which this menu also
 * handles to refresh its own controls. Close unpauses and frees the menu, and the static
 * IsPauseMenuOpen flag tracks whether it is shown.
 */
using Godot;
using System.Linq;

public partial class PauseMenu : Control
{
    [Export] public Button Continue;
    [Export] public Button Forfeit;
    [Export] public Button Settings;
    [Export] public Button Feedback;
    [Export] public Button MainMenu;
    [Export] public SettingsMenu SettingsMenu;
    [Export] public Control PauseMenuView;
    [Export] public Control GameSettingsContainer;
    [Export] public Slider GameSpeed;
    [Export] public Godot.CheckBox CardContinueButton;
    [Export] public Godot.BaseButton ResetToDefault;
    [Export] public PopupBox_Forfeit ForfeitPopup;

    /// <summary>
    /// Tracks this menu's visibility for other code: set from Visible on entering the tree and on
    /// visibility changes, cleared on exit.
    /// </summary>
    public static bool IsPauseMenuOpen { get; private set; } = false;
    /// <summary>
    /// Makes Close run once even if it is called again before the node is freed.
    /// </summary>
    private bool _isClosing = false;

    public override void _Ready()
    {
        // Always mode keeps this menu processing input after the next line pauses the tree.
        ProcessMode = ProcessModeEnum.Always;
        GetTree().Paused = true;

        Settings.Pressed += OnSettings;
        SettingsMenu.EventCompleted += OnSettingsClose;
        Feedback.Pressed += OpenFeedback;

        ZIndex = 4095;

        InitGameSpeedSetting();
        if (CardContinueButton is not null)
        {
            InitCardContinueButton();
            CardContinueButton.Pressed += OnCardContinuePressed;
        }

        GameSpeed.ValueChanged += value =>
        {
            GameSettings.Instance.GameSpeed = (float)value;
            GameSettings.Instance.Save();
            GetTree().Root.PropagateNotification(UtuNotifications.GameSpeedChanged);
        };
        ResetToDefault.Pressed += OnResetToDefaultPressed;
    }

    private void InitCardContinueButton()
    {
        CardContinueButton.ButtonPressed = GameSettings.Instance.CardContinueButton;
    }

    private void InitGameSpeedSetting()
    {
        // Bounds are set before Value so the stored speed is clamped to 0.5–3, not to the slider's
        // previous range.
        GameSpeed.MaxValue = 3;
        GameSpeed.MinValue = 0.5f;
        GameSpeed.Step = 0.1f;
        GameSpeed.Value = GameSettings.Instance.GameSpeed;
    }

    private void OnResetToDefaultPressed()
    {
        // A fresh GameSettings supplies the default speed; only GameSpeed is reset, and the slider
        // refreshes through the propagated notification.
        var defaultSettings = new GameSettings();
        GameSettings.Instance.GameSpeed = defaultSettings.GameSpeed;
        GameSettings.Instance.Save();
        GetTree().Root.PropagateNotification(UtuNotifications.GameSpeedChanged);
    }

    private void OnCardContinuePressed()
    {
        // Flips the stored setting rather than reading the checkbox, then forces the checkbox to
        // match it.
        GameSettings.Instance.CardContinueButton = !GameSettings.Instance.CardContinueButton;
        CardContinueButton.ButtonPressed = GameSettings.Instance.CardContinueButton;
        GameSettings.Instance.Save();
        GetTree().Root.PropagateNotification(UtuNotifications.PauseCardsChanged);
    }

    private bool IsInGameScene()
    {
        var parent = GetParent();
        return parent is not null && parent.GetChildren().Any(child => child.SceneFilePath == "res://Core/Game/Game.tscn");
    }

    public override void _EnterTree()
    {
        IsPauseMenuOpen = Visible;
    }

    public override void _ExitTree()
    {
        IsPauseMenuOpen = false;
    }

    public override void _Notification(int what)
    {
        if (what == NotificationVisibilityChanged)
        {
            IsPauseMenuOpen = Visible;
        }

        if (what == UtuNotifications.GameSpeedChanged)
        {
            InitGameSpeedSetting();
        }
        if (what == UtuNotifications.PauseCardsChanged)
        {
            InitCardContinueButton();
        }
    }

    public void Close()
    {
        if (_isClosing) return;
        _isClosing = true;

        GetTree().Paused = false;
        Visible = false;
        // RemoveChild detaches now, so _ExitTree clears IsPauseMenuOpen at once rather than when
        // QueueFree runs.
        GetParent()?.RemoveChild(this);
        QueueFree();
    }

    public void OpenFeedback()
    {
        var scene = GD.Load<PackedScene>("res://Art/UI/PopupBox_OpenFeedbackForm.tscn").Instantiate() as PopupBox_OpenFeedbackForm;
        AddChild(scene);
        scene.GlobalPosition = GetViewportRect().Size / 2f - scene.Size / 2f;
    }

    public void ShowSettingsMenu(bool enableLanguageOptions)
    {
        SettingsMenu.EnableLanguageOptions(enableLanguageOptions);
        SettingsMenu.Visible = true;
        PauseMenuView.Visible = false;
    }

    private void OnSettings() { ShowSettingsMenu(false); }

    private void OnSettingsClose()
    {
        PauseMenuView.Visible = true;
        SettingsMenu.Visible = false;
    }
}
