/*
 * Builds a Godot settings screen whose widgets edit the shared GameSettings.Instance directly,
 * then commit, revert or reset those edits as a batch. Each change handler writes its new value
 * into GameSettings.Instance and sets _anySettingChanged, and display, window mode and resolution
 * changes also set _windowSettingsChanged. The Init methods go the other way, copying GameSettings
 * values back into the widgets, and InitAll refreshes all of them after a load, reset or language
 * change. Apply either commits at once or, when window settings changed, first resizes the window
 * and waits on an auto-revert popup. Cancel reloads the saved settings. Defaults are restored
 * either for the open tab or for everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Godot;

[Tool]
public partial class SettingsMenu : Control, IView
{
    [Export]
    public Texture2D CursorTexture;

    [Export]
    public Vector2 CursorHotspot;

    [Export]
    public Button Apply;

    [Export]
    public Button Default;

    [Export]
    public Button Cancel;

    [Export]
    public Button Video;

    [Export]
    public Button Audio;

    [Export]
    public Button Gameplay;
    
    [Export]
    public Button Controls;

    [Export]
    public Button Language;

    [Export]
    public Control VideoTab;
    [Export]
    public Control AudioTab;
    [Export]
    public Control GameplayTab;
    [Export]
    public Control ControlsTab;
    [Export]
    public Control LanguageTab;
    
    [Export]
    private OptionButton _display;
    [Export]
    private OptionButton _windowMode;
    [Export]
    private OptionButton _resolutions;
    [Export]
    private Slider _gameSpeed;
    [Export]
    private Button _gameSpeedDefault;
    [Export]
    private Slider _textSize;
    [Export]
    private	Button _textSizeDefault;
    [Export]
    private	CheckBox _useCustomCursor;
    [Export]
    private	Slider _mouseSensitivity;
    [Export]
    private	Button _mouseSensitivityDefault;
    [Export]
    private	Slider _tooltipDelay;
    [Export]
    private	Button _tooltipDelayDefault;
    [Export]
    private	CheckBox _reduceTokenVisuals;
    [Export]
    private	CheckBox _holdingDownButtons;
    [Export]
    private	CheckBox _toggleButtonsInstead;
    [Export]
    private	CheckBox _usingMouseWheel;
    [Export]
    private	CheckBox _buttonsInstead;
    [Export]
    private OptionButton _selectConfirmBind;
    
    [Export]
    private Control VolumeSettingsRoot;
    [Export]
    private PackedScene VolumeSettingScene;

    [Export]
    private OptionButton _languages;
    [Export]
    private CheckBox _pauseCardsCheckbox;

    [Export]
    private PopupBox_ApplySettings _popupApply;

    [Export]
    private PopupBox_ApplySettings_AutomaticRevert _applyAutoRevert;

    [Export]
    private PopupBox_DefaultSettings _popupDefault;

    private List<Vector2I> _resolutionValues;

    /// <summary>
    /// The tabs of the menu. Its member names also build translation keys in OnClickDefault.
    /// </summary>
    enum State
    {
        Video,
        Audio,
        Gameplay,
        Controls,
        Language
    }
    
    /// <summary>
    /// Starts as Video, the first member, until SetState changes it. The per-tab default and revert
    /// switches read it.
    /// </summary>
    private State _currentState;
    
    /// <summary>
    /// Set by Cancel and never cleared in this class. OnRevert fires EventCompleted only while it
    /// is true, so a revert from the auto-revert popup keeps the menu open.
    /// </summary>
    private bool _cancelPressed = false;

    /// <summary>
    /// False until the first InitVolumeSettings call has built one VolumeSetting per audio bus and
    /// wired its handlers. Later calls reuse those controls instead of adding duplicates.
    /// </summary>
    private bool _volumeSlidersInitialized;
    /// <summary>
    /// Defaults to false, so the Language tab stays hidden until EnableLanguageOptions(true) is
    /// called.
    /// </summary>
    private bool _enableLanguageOptions;
    /// <summary>
    /// Marks edits to display, window mode or resolution. These need a window update and the
    /// auto-revert confirmation on Apply, and a window-aware reload on Cancel.
    /// </summary>
    private bool _windowSettingsChanged = false;
    /// <summary>
    /// Decides whether Back closes at once or first asks to apply or revert. ChangeSettings and
    /// OnRevert clear it.
    /// </summary>
    private bool _anySettingChanged = false;

    /// <summary>
    /// Raised only when an apply that closes the menu finishes, right after EventCompleted.
    /// </summary>
    public event Action SettingsApplied;
    /// <summary>
    /// Signals that the menu is done: Back with no changes, Cancel's revert, or an apply that
    /// closes.
    /// </summary>
    public event Action EventCompleted;
    
    /// <summary>
    /// Runs in the game only, because the class is a [Tool] and returns early inside the editor. It
    /// wires the three popups' events to their handlers before starting the asynchronous setup.
    /// </summary>
    public override void _Ready()
    {
        if (Engine.IsEditorHint())
            return;
        GD.Print("INITIALIZE -> " + this.GetHierarchy());
        GD.Print(new Exception().StackTrace);
        _popupApply.Apply += OnApplyAndClosePressed;
        _popupApply.Revert += OnCancelPressed;
        _applyAutoRevert.Apply += OnConfirmApply;
        _applyAutoRevert.Revert += OnAutoRevert;
        _popupDefault.DefaultAll += OnDefaultAll;
        _popupDefault.DefaultThese += OnDefaultThese;
        _popupDefault.Back += OnPopupBack;
        CoroutineRunner.Run(Initialize());
    }

    /// <summary>
    /// Waits for GameSettings to apply before reading any values, so the widgets show settings that
    /// are already in effect. The resolution list must exist before InitAll, because
    /// InitResolutionSettings ends by indexing it.
    /// </summary>
    private IEnumerator Initialize()
    {
        yield return GameSettings.Instance.Apply(false);
        _usingMouseWheel.ButtonPressed = GameSettings.Instance.UsingMouseWheel;
        _holdingDownButtons.ButtonPressed = GameSettings.Instance.HoldingDownButtons;

        _resolutionValues = GenerateResolutionList();
        InitAll();
    }

    /// <summary>
    /// Flips the stored flag and redraws the checkbox from the stored value, so the box and the
    /// setting can't drift apart.
    /// </summary>
    private void OnPauseCards()
    {
        GameSettings.Instance.CardContinueButton = !GameSettings.Instance.CardContinueButton;
        _pauseCardsCheckbox.ButtonPressed = GameSettings.Instance.CardContinueButton;
        _anySettingChanged = true;
    }

    private void OnVisibilityChanged()
    {
    }

    /// <summary>
    /// InitWindowModeSetting runs before InitResolutionSettings. It sets the resolution dropdown's
    /// enabled state, and the resolution step then rebuilds the list and selects the current window
    /// size.
    /// </summary>
    private void InitAll()
    {
        InitLanguage();
        InitDisplay();
        InitWindowModeSetting();
        InitResolutionSettings();
        InitGameSpeedSetting();
        InitCardTextSizeSettings();
        InitMouseSensitivitySettings();
        InitTooltipDelaySetting();
        InitReduceTokenVisualsSetting();
        InitHoldingDownButtons();
        InitUsingMouseWheelButtons();
        InitVolumeSettings();
        InitCustomCursor();
        InitCardContinueButton();
    }

    /// <summary>
    /// Hiding the Language tab while it is open moves the menu to Video, so no empty tab stays
    /// shown.
    /// </summary>
    public void EnableLanguageOptions(bool enabled)
    {
        _enableLanguageOptions = enabled;
        Language.Visible = enabled;
        
        if (_currentState == State.Language && !enabled)
        {
            SetState(State.Video);
            LanguageTab.Visible = false;
        }
    }

    private void InitCardContinueButton()
    {
        _pauseCardsCheckbox.ButtonPressed = GameSettings.Instance.CardContinueButton;
    }
   
    /// <summary>
    /// A null texture gives the arrow back to the system cursor. Otherwise CursorTexture becomes
    /// the arrow cursor, with CursorHotspot as its click point.
    /// </summary>
    private void InitCustomCursor()
    {
        _useCustomCursor.ButtonPressed = GameSettings.Instance.UseCustomCursor;
        if (GameSettings.Instance.UseCustomCursor)
        {
            Input.SetCustomMouseCursor(CursorTexture, Input.CursorShape.Arrow, CursorHotspot);
        }
        else
        {
            Input.SetCustomMouseCursor(null);
        }
    }

    /// <summary>
    /// Items are removed from the highest index down so the indices still to be removed stay valid.
    /// Screens are labelled from 1, but the item index is the screen index, so index 0 is labelled
    /// "1" and is stored as Display 0. Any exception is only printed, leaving the dropdown partly
    /// filled.
    /// </summary>
    private void InitDisplay()
    {
        try
        {
            for (var i = _display.ItemCount - 1; i >= 0; i--)
            {
                _display.RemoveItem(i);
            }

            for (var i = 0; i < DisplayServer.GetScreenCount(); i++)
            {
                _display.AddItem((i + 1).ToString());
            }

            _display.Selected = GameSettings.Instance.Display;
        }
        catch (Exception e)
        {
            GD.Print(e);
        }
    }

    /// <summary>
    /// Each locale's native name is added with its Index as the item id. The selection is then set
    /// from Utu.GetCurrentLocaleIndex.
    /// </summary>
    private void InitLanguage()
    {
        try
        {
            for (var i = _languages.ItemCount - 1; i >= 0; i--)
            {
                _languages.RemoveItem(i);
            }

            foreach (var locale in Utu.Locales)
                _languages.AddItem(locale.Value.Native, locale.Value.Index);

            _languages.Selected = Utu.GetCurrentLocaleIndex();
        }
        catch (Exception e)
        {
            GD.Print(e);
        }
    }

    private void OnDefaultAll()
    {
        HidePopups();
        DefaultAll();
    }

    /// <summary>
    /// The apply popup's Apply button closes the menu after applying, and its Revert button behaves
    /// like Cancel.
    /// </summary>
    private void OnBack()
    {
        if (!_anySettingChanged)
        {
            EventCompleted?.Invoke();
            return;
        }

        ShowPopup(_popupApply);
    }

    /// <summary>
    /// The popup's parent container is also made visible, so the popup shows even when that overlay
    /// was hidden.
    /// </summary>
    private void ShowPopup(Control popup)
    {
        ((Control) popup.GetParent()).Visible = true;
        popup.Visible = true;
    }

    /// <summary>
    /// Only _popupApply's parent is hidden. Each popup is then hidden on its own.
    /// </summary>
    private void HidePopups()
    {
        ((Control) _popupApply.GetParent()).Visible = false;
        _popupApply.Visible = false;
        _popupDefault.Visible = false;
        _applyAutoRevert.Visible = false;
    }

    /// <summary>
    /// Resets only the settings of the open tab. There is no case for the Language tab, so reaching
    /// this on that tab throws ArgumentOutOfRangeException.
    /// </summary>
    private void OnDefaultThese()
    {
        HidePopups();
        switch (_currentState)
        {
            case State.Video:
                DefaultVideoSettings();
                break;
            case State.Audio:
                DefaultAudioSettings();
                break;
            case State.Gameplay:
                DefaultGameplaySettings();
                break;
            case State.Controls:
                DefaultControls();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Mirrors OnDefaultThese, but copies from the saved settings instead of the defaults, and it
    /// also throws on the Language tab.
    /// </summary>
    private void OnRevertThese()
    {
        HidePopups();
        switch (_currentState)
        {
            case State.Video:
                RevertVideoSettings();
                break;
            case State.Audio:
                RevertAudioSettings();
                break;
            case State.Gameplay:
                RevertGameplaySettings();
                break;
            case State.Controls:
                RevertControls();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void DefaultControls()
    {
        var to = GameSettings.Instance.GetDefaultSettings();
        SetControls(to);
    }

    private void RevertControls()
    {
        var to = GameSettings.Instance.GetSavedSettings();
        SetControls(to);
    }

    /// <summary>
    /// Copies only the three control fields from the given snapshot into the live settings, then
    /// refreshes their widgets. The snapshot may be the defaults or the saved file.
    /// </summary>
    private void SetControls(GameSettings to)
    {
        GameSettings.Instance.MouseSensitivity = to.MouseSensitivity;
        GameSettings.Instance.HoldingDownButtons = to.HoldingDownButtons;
        GameSettings.Instance.UsingMouseWheel = to.UsingMouseWheel;
        InitMouseSensitivitySettings();
        InitHoldingDownButtons();
        InitUsingMouseWheelButtons();
    }

    private void DefaultGameplaySettings()
    {
        var to = GameSettings.Instance.GetDefaultSettings();
        SetGameplaySettings(to);
    }

    private void RevertGameplaySettings()
    {
        var to = GameSettings.Instance.GetSavedSettings();
        SetGameplaySettings(to);
    }

    /// <summary>
    /// Copies four gameplay fields. Widgets are refreshed for speed, text size and cursor only, and
    /// the cursor refresh also applies the cursor at once.
    /// </summary>
    private void SetGameplaySettings(GameSettings to)
    {
        GameSettings.Instance.GameSpeed = to.GameSpeed;
        GameSettings.Instance.TextSizeMultiplier = to.TextSizeMultiplier;
        GameSettings.Instance.UseCustomCursor = to.UseCustomCursor;
        GameSettings.Instance.CardContinueButton = to.CardContinueButton;
        InitGameSpeedSetting();
        InitCardTextSizeSettings();
        InitCustomCursor();
    }

    private void DefaultAudioSettings()
    {
        var to = GameSettings.Instance.GetDefaultSettings();
        SetAudioSettings(to);
    }

    private void RevertAudioSettings()
    {
        var to = GameSettings.Instance.GetSavedSettings();
        SetAudioSettings(to);
    }

    /// <summary>
    /// Overwrites only the bus volumes present in the snapshot. Keys missing from it keep their
    /// live value, and mute flags are left alone. InitVolumeSettings then pushes the values to the
    /// sliders and the AudioServer.
    /// </summary>
    private void SetAudioSettings(GameSettings to)
    {
        foreach (var kvp in to.VolumeSettings)
            GameSettings.Instance.VolumeSettings[kvp.Key] = kvp.Value;

        InitVolumeSettings();
    }

    private void DefaultVideoSettings()
    {
        var to = GameSettings.Instance.GetDefaultSettings();
        SetVideoSettings(to);
    }

    private void RevertVideoSettings()
    {
        var to = GameSettings.Instance.GetSavedSettings();
        SetVideoSettings(to);
    }

    /// <summary>
    /// Copies window mode and resolution, then resizes the window asynchronously. Display choice
    /// and _windowSettingsChanged are left untouched.
    /// </summary>
    private void SetVideoSettings(GameSettings to)
    {
        GameSettings.Instance.WindowMode = to.WindowMode;
        GameSettings.Instance.ResolutionX = to.ResolutionX;
        GameSettings.Instance.ResolutionY = to.ResolutionY;
        CoroutineRunner.Run(UpdateWindow());
    }

    private void OnPopupBack()
    {
        HidePopups();
    }

    private void OnAutoRevert()
    {
        OnRevert();
    }

    /// <summary>
    /// The reload runs as a coroutine, so _anySettingChanged is cleared, and EventCompleted may
    /// fire, before CancelChanges finishes reloading and refreshing the widgets.
    /// </summary>
    private void OnRevert()
    {
        HidePopups();
        CoroutineRunner.Run(CancelChanges());
        _anySettingChanged = false;
        if (_cancelPressed)
            EventCompleted?.Invoke();
    }

    /// <summary>
    /// The popup's label comes from the current tab. For example, State.Audio gives the key
    /// "SETTINGSMENU_AUDIO".
    /// </summary>
    private void OnClickDefault()
    {
        ShowPopup(_popupDefault);
        _popupDefault.Initialize(Utu.Tr("SETTINGSMENU_" + _currentState.ToString().ToUpper()));
    }

    private void OnVideo()
    {
        SetState(State.Video);
    }

    private void OnAudio()
    {
        SetState(State.Audio);
    }

    private void OnGameplay()
    {
        SetState(State.Gameplay);
    }

    private void OnControls()
    {
        SetState(State.Controls);
    }

    private void OnLanguage()
    {
        SetState(State.Language);
    }

    /// <summary>
    /// Exactly one tab body is shown. Language shows only while language options are enabled.
    /// </summary>
    private void SetState(State state)
    {
        VideoTab.Visible = state == State.Video;
        AudioTab.Visible = state == State.Audio;
        GameplayTab.Visible = state == State.Gameplay;
        ControlsTab.Visible = state == State.Controls;
        LanguageTab.Visible = state == State.Language && _enableLanguageOptions;
        _currentState = state;
    }

    /// <summary>
    /// Makes the dropdown list's popup background transparent, and does nothing if the button has
    /// no popup.
    /// </summary>
    private void SetTransparentBg(OptionButton ob)
    {
        var list = ob.GetPopup();
        if (list == null)
            return;

        list.TransparentBg = true;
    }

    private void OnResolutionsToggled() => SetTransparentBg(_resolutions);

    private void OnDisplayToggled() => SetTransparentBg(_display);

    private void OnWindowModeToggled() => SetTransparentBg(_windowMode);

    private void OnLanguagesToggled() => SetTransparentBg(_languages);

    /// <summary>
    /// CallDeferred looks the method up by name and runs it when the engine next processes deferred
    /// calls, not during the toggle signal itself.
    /// </summary>
    private void OnResolutionsPopupToggled(bool toggled) => CallDeferred(nameof(OnResolutionsToggled));

    private void OnDisplayPopupToggled(bool toggled) => CallDeferred(nameof(OnDisplayToggled));

    private void OnWindowModePopupToggled(bool toggled) => CallDeferred(nameof(OnWindowModeToggled));

    private void OnLanguagesPopupToggled(bool toggled) => CallDeferred(nameof(OnLanguagesToggled));

    private void OnApplyPressed()
    {
        OnApply(false);
    }

    private void OnApplyAndClosePressed()
    {
        OnApply(true);
    }

    private void OnCancelPressed()
    {
        _cancelPressed = true;
        OnRevert();
    }

    /// <summary>
    /// When window settings changed, closeSettings is ignored. The window is resized and the
    /// auto-revert popup decides the rest, and its confirmation applies without closing the menu.
    /// </summary>
    private void OnApply(bool closeSettings)
    {
        HidePopups();
        if (_windowSettingsChanged)
        {
            CoroutineRunner.Run(OnApplyRoutine());
        }
        else
        {
            CoroutineRunner.Run(ChangeSettings(closeSettings));
        }
    }

    /// <summary>
    /// The window is resized before the popup appears, so the player sees the new mode or
    /// resolution while choosing to keep it or let it revert.
    /// </summary>
    private IEnumerator OnApplyRoutine()
    {
        yield return UpdateWindow();
        ShowPopup(_applyAutoRevert);
        _applyAutoRevert.Run();
    }

    private void OnConfirmApply()
    {
        HidePopups();
        CoroutineRunner.Run(ChangeSettings(false));
    }

    /// <summary>
    /// After the settings apply, the game-speed and pause-card notifications go to the whole tree
    /// from the root. That tree includes this menu, whose _Notification then refreshes its own
    /// widgets. Both change flags are cleared before the optional close events fire.
    /// </summary>
    private IEnumerator ChangeSettings(bool closeSettings = true)
    {
        yield return GameSettings.Instance.Apply(false);
        GetTree().Root.PropagateNotification(UtuNotifications.GameSpeedChanged);
        GetTree().Root.PropagateNotification(UtuNotifications.PauseCardsChanged);
        _anySettingChanged = false;
        _windowSettingsChanged = false;
        if (closeSettings)
        {
            EventCompleted?.Invoke();
            SettingsApplied?.Invoke();
        }
    }

    /// <summary>
    /// Handles notifications that ChangeSettings sends from the root, redrawing the game speed
    /// slider and card-continue checkbox from the stored values.
    /// </summary>
    public override void _Notification(int what)
    {
        if (what == UtuNotifications.GameSpeedChanged)
        {
            InitGameSpeedSetting();
        }

        if (what == UtuNotifications.PauseCardsChanged)
        {
            InitCardContinueButton();
        }
    }

    private void DefaultAll()
    {
        CoroutineRunner.Run(DefaultAllRoutine());
    }
    
    /// <summary>
    /// The defaults are saved to storage before they are loaded. This replaces the saved settings,
    /// so a later Cancel reloads the defaults, not the settings that were saved before. Load gets
    /// true here, while CancelChanges passes whether window settings changed.
    /// </summary>
    private IEnumerator DefaultAllRoutine()
    {
        GameSettings.Instance.GetDefaultSettings().Save();
        yield return GameSettings.Instance.Load(true);
        _windowSettingsChanged = false;
        InitAll();
    }

    /// <summary>
    /// Passes the window flag to Load before clearing it, then redraws every widget from the
    /// reloaded values.
    /// </summary>
    private IEnumerator CancelChanges()
    {
        yield return GameSettings.Instance.Load(_windowSettingsChanged);
        _windowSettingsChanged = false;
        InitAll();
    }
    
    /// <summary>
    /// Items are added in order with ids 0 (fullscreen), 1 (windowed) and 2 (borderless). An item's
    /// index therefore equals its id, and WindowMode can be used directly as Selected. Resolution
    /// can be picked only in windowed mode (1).
    /// </summary>
    private void InitWindowModeSetting()
    {
        try
        {
            for (var i = _windowMode.ItemCount - 1; i >= 0; i--)
            {
                _windowMode.RemoveItem(i);
            }

            _windowMode.AddItem(
                Utu.Tr("SETTINGSMENU_VIDEO_RESOLUTION_FULLSCREEN"), 0);
            _windowMode.AddItem(
                Utu.Tr("SETTINGSMENU_VIDEO_RESOLUTION_WINDOWED"), 1);
            _windowMode.AddItem(
                Utu.Tr("SETTINGSMENU_VIDEO_RESOLUTION_BORDERLESS"), 2);

            _windowMode.Selected = GameSettings.Instance.WindowMode;

            _resolutions.Disabled =
                !(GameSettings.Instance.WindowMode == 1);
        }
        catch (Exception ex)
        {
            GD.Print(ex);
        }
    }

    /// <summary>
    /// After the window changes, the resolution list is rebuilt, because the window and screen
    /// sizes it contains may have changed.
    /// </summary>
    private IEnumerator UpdateWindow()
    {
        yield return GameSettings.Instance.UpdateWindow();
        InitResolutionSettings();
    }

    /// <summary>
    /// Fullscreen (0) and borderless (2) follow the screen, so the stored resolution is reset to
    /// the screen size from the current list. Windowed (1) keeps the previous resolution.
    /// </summary>
    private void OnWindowmodeSelected(long selected)
    {
        GameSettings.Instance.WindowMode = (int)selected;
        _resolutions.Disabled = !(GameSettings.Instance.WindowMode == 1);
        _windowSettingsChanged = true;
        _anySettingChanged = true;
        if (selected is 0 or 2)
            SetSelectedResolutionAsScreenSize();
    }

    /// <summary>
    /// An unknown id is logged and leaves everything unchanged. Otherwise the locale is switched at
    /// once and InitAll rebuilds the widgets, so translated item labels such as the window modes
    /// are recreated in the new language. The rest of the tree is then notified.
    /// </summary>
    private void OnLanguageChange(long selected)
    {
        if (!Utu.TryGetLocaleData((int)selected, out var locale))
        {
            GD.PrintErr($"Failed to find locale with id: {selected}");
            return;
        }
        
        _anySettingChanged = true;
        GameSettings.Instance.LanguageCode = locale.Code;
        TranslationServer.Singleton.SetLocale(locale.Code);
        InitAll();
        GetTree().Root.PropagateNotification(UtuNotifications.LocalizationChanged);
    }

    /// <summary>
    /// The index maps straight to a screen number, because InitDisplay adds one item per screen in
    /// order.
    /// </summary>
    private void OnDisplaySelected(long index)
    {
        GameSettings.Instance.Display = (int)index;
        _windowSettingsChanged = true;
        _anySettingChanged = true;
    }

    private void OnGameSpeedChanged(double value)
    {
        GameSettings.Instance.GameSpeed = (float)value;
        _anySettingChanged = true;
    }
    
    /// <summary>
    /// The slider is moved to match the restored value of 1.
    /// </summary>
    private void OnGameSpeedDefaultPressed()
    {
        GameSettings.Instance.GameSpeed = 1f;
        _gameSpeed.Value = GameSettings.Instance.GameSpeed;
        _anySettingChanged = true;
    }

    private void OnUseCustomCursorSelected()
    {
        GameSettings.Instance.UseCustomCursor = !GameSettings.Instance.UseCustomCursor;
        InitCustomCursor();
        _anySettingChanged = true;
    }

    /// <summary>
    /// Rebuilds the items on every call, each with its list index as its id, so item i always
    /// matches _resolutionValues[i].
    /// </summary>
    private void InitResolutionSettings()
    {
        //Generate resolution
        _resolutionValues = GenerateResolutionList();

        _resolutions.Clear();
        for (int i = 0; i < _resolutionValues.Count; i++)
        {
            _resolutions.AddItem($"{_resolutionValues[i].X} x {_resolutionValues[i].Y}", i);
        }

        SetSelectedResolutionAsWindowSize();
    }

    private void SetSelectedResolutionAsWindowSize()
    {
        // FindIndex returns -1 when the window size is not in the list, and OnResolutionSelected
        // then indexes the list with that value. The list is always rebuilt with the current
        // window size just before this call, which keeps the size present.
        var index = _resolutionValues.FindIndex(r => r == DisplayServer.WindowGetSize());
        _resolutions.Selected = index;
        OnResolutionSelected(index);
    }

    /// <summary>
    /// Looks up DisplayServer.ScreenGetSize(), which GenerateResolutionList adds to the set, in the
    /// list built by the most recent rebuild.
    /// </summary>
    private void SetSelectedResolutionAsScreenSize()
    {
        var index = _resolutionValues.FindIndex(r => r == DisplayServer.ScreenGetSize());
        _resolutions.Selected = index;
        OnResolutionSelected(index);
    }

    /// <summary>
    /// Only a pick made by the user marks settings as changed. The programmatic selections in the
    /// two SetSelected methods call OnResolutionSelected directly and leave the flags alone.
    /// </summary>
    private void OnResolutionsItemSelected(long i)
    {
        OnResolutionSelected(i);
        _windowSettingsChanged = true;
        _anySettingChanged = true;
    }

    /// <summary>
    /// The index is a position in _resolutionValues. The chosen size is written into GameSettings
    /// only, and the window changes later through UpdateWindow on apply.
    /// </summary>
    private void OnResolutionSelected(long index)
    {
        var scale = _resolutionValues[(int)index];
        GameSettings.Instance.ResolutionX = scale.X;
        GameSettings.Instance.ResolutionY = scale.Y;
    }

    /// <summary>
    /// Range clamps Value to its limits, so the limits are set before the stored speed is shown.
    /// For example, a stored 4 would display as 3.
    /// </summary>
    private void InitGameSpeedSetting()
    {
        _gameSpeed.MaxValue = 3d;
        _gameSpeed.MinValue = 0.5d;
        _gameSpeed.Step = .1f;
        _gameSpeed.Value = GameSettings.Instance.GameSpeed;
    }

    /// <summary>
    /// The 0.0001 tolerance ignores calls that carry the value already stored. Redrawing the slider
    /// from the settings then neither marks a change nor resends FontSizeChanged.
    /// </summary>
    private void OnTextSizeChanged(double value)
    {
        if (Math.Abs(GameSettings.Instance.TextSizeMultiplier - (float)value) > 0.0001f)
        {
            GameSettings.Instance.TextSizeMultiplier = (float)value;
            _anySettingChanged = true;
            GetTree().Root.PropagateNotification(UtuNotifications.FontSizeChanged);
        }
    }

    /// <summary>
    /// The FontSizeChanged notification lets other nodes re-layout their text at once, before the
    /// change is applied.
    /// </summary>
    private void OnTextSizeDefaultPressed()
    {
        GameSettings.Instance.TextSizeMultiplier = 1f;
        _textSize.Value = GameSettings.Instance.TextSizeMultiplier;
        _anySettingChanged = true;
        GetTree().Root.PropagateNotification(UtuNotifications.FontSizeChanged);
    }

    private void InitCardTextSizeSettings()
    {
        _textSize.MaxValue = 2d;
        _textSize.MinValue = 0.5d;
        _textSize.Step = .1f;
        _textSize.Value = GameSettings.Instance.TextSizeMultiplier;
    }

    /// <summary>
    /// Sensitivity is limited to 0.25 to 2 in 0.1 steps. The limits are set before the stored
    /// value, so the value is clamped into them.
    /// </summary>
    private void InitMouseSensitivitySettings()
    {
        _mouseSensitivity.MaxValue = 2d;
        _mouseSensitivity.MinValue = 0.25d;
        _mouseSensitivity.Step = .1f;
        _mouseSensitivity.Value = GameSettings.Instance.MouseSensitivity;
    }

    private void OnMouseSensitivityChanged(double value)
    {
        GameSettings.Instance.MouseSensitivity = (float)value;
        _anySettingChanged = true;
    }

    private void OnMouseSensitivityDefaultPressed()
    {
        GameSettings.Instance.MouseSensitivity = 1f;
        _mouseSensitivity.Value = GameSettings.Instance.MouseSensitivity;
        _anySettingChanged = true;
    }

    private void InitTooltipDelaySetting()
    {
        _tooltipDelay.MaxValue = 5;
        _tooltipDelay.MinValue = 0;
        _tooltipDelay.Step = .1f;
        _tooltipDelay.Value = GameSettings.Instance.TooltipDelay;
    }

    private void OnTooltipDelayChanged(double value)
    {
        GameSettings.Instance.TooltipDelay = (float)value;
        _anySettingChanged = true;
    }

    /// <summary>
    /// The default delay here is 0.1, not 0 or 1 like the other defaults.
    /// </summary>
    private void OnTooltipDelayDefaultPressed()
    {
        GameSettings.Instance.TooltipDelay = .1f;
        _tooltipDelay.Value = GameSettings.Instance.TooltipDelay;
        _anySettingChanged = true;
    }

    private void InitReduceTokenVisualsSetting()
    {
        _reduceTokenVisuals.ButtonPressed = GameSettings.Instance.ReduceTokenVisuals;
    }

    private void OnReduceTokenVisualsPressed()
    {
        GameSettings.Instance.ReduceTokenVisuals = !GameSettings.Instance.ReduceTokenVisuals;
        _reduceTokenVisuals.ButtonPressed = GameSettings.Instance.ReduceTokenVisuals;
        _anySettingChanged = true;
    }

    /// <summary>
    /// The two checkboxes act as a pair of mutually exclusive choices. One always shows the setting
    /// and the other its opposite.
    /// </summary>
    private void InitHoldingDownButtons()
    {
        _holdingDownButtons.ButtonPressed = GameSettings.Instance.HoldingDownButtons;
        _toggleButtonsInstead.ButtonPressed = !GameSettings.Instance.HoldingDownButtons;
    }

    /// <summary>
    /// The stored flag flips whichever box was pressed, and both boxes are then redrawn from it.
    /// </summary>
    private void OnHoldingDownButtonsOnPressed()
    {
        GameSettings.Instance.HoldingDownButtons = !GameSettings.Instance.HoldingDownButtons;
        _holdingDownButtons.ButtonPressed = GameSettings.Instance.HoldingDownButtons;
        _toggleButtonsInstead.ButtonPressed = !GameSettings.Instance.HoldingDownButtons;
        _anySettingChanged = true;
    }

    private void InitUsingMouseWheelButtons()
    {
        _usingMouseWheel.ButtonPressed = GameSettings.Instance.UsingMouseWheel;
        _buttonsInstead.ButtonPressed = !GameSettings.Instance.UsingMouseWheel;
    }

    private void OnUsingMouseWheelOnPressed()
    {
        GameSettings.Instance.UsingMouseWheel = !GameSettings.Instance.UsingMouseWheel;
        _usingMouseWheel.ButtonPressed = GameSettings.Instance.UsingMouseWheel;
        _buttonsInstead.ButtonPressed = !GameSettings.Instance.UsingMouseWheel;
        _anySettingChanged = true;
    }

    /// <summary>
    /// Makes one VolumeSetting for each AudioServer bus on the first call and reuses it later.
    /// Later calls find it by matching CachedBusId to the upper-cased bus name, and First throws if
    /// none matches. A stored volume overrides the bus's current level. A stored mute flag checks
    /// the box when the bus is not muted.
    /// </summary>
    private void InitVolumeSettings()
    {
        for (var i = 0; i < AudioServer.BusCount; i++)
        {
            // The loop variable i is shared across iterations, so the handlers below capture this
            // per-iteration copy to keep their own bus index.
            var busIdx = i;
            var name = AudioServer.GetBusName(i);

            VolumeSetting volumeSetting = null;

            if (!_volumeSlidersInitialized)
            {
                volumeSetting = VolumeSettingScene.Instantiate<VolumeSetting>();
                VolumeSettingsRoot.AddChild(volumeSetting);
            }
            else
            {
                volumeSetting = (VolumeSetting) VolumeSettingsRoot.GetChildren().First(n =>
                    n is VolumeSetting {CachedBusId: var id} && id == name.ToUpper());
            }

            var initialValue = VolumeSetting.DbToLinear(AudioServer.GetBusVolumeDb(i));

            if (GameSettings.Instance.VolumeSettings.TryGetValue(name, out var customVol))
            {
                initialValue = customVol;
            }

            if (GameSettings.Instance.VolumeMuted.TryGetValue(name, out var muted))
            {
                volumeSetting.CheckBox.ButtonPressed = !muted;
            }

            // Initialize runs before the bus is set, so the AudioServer gets the mute state and dB
            // level the control now holds.
            volumeSetting.Initialize(name, initialValue);
            AudioServer.SetBusMute(busIdx, volumeSetting.IsMuted);
            AudioServer.SetBusVolumeDb(busIdx, volumeSetting.SliderValueToDB());

            // Handlers are wired on the first pass only. Later calls would otherwise attach a
            // second handler to each slider and checkbox.
            if (_volumeSlidersInitialized)
                continue;

            volumeSetting.Slider.ValueChanged += value =>
            {
                AudioServer.SetBusVolumeDb(busIdx, volumeSetting.SliderValueToDB());
                // Stores the level as a fraction of the slider's maximum. For example, 50 on a
                // slider with maximum 100 is saved as 0.5.
                GameSettings.Instance.VolumeSettings[name] = value / volumeSetting.Slider.MaxValue;
                _anySettingChanged = true;
            };

            volumeSetting.CheckBox.Pressed += () =>
            {
                GD.Print($"Mute: {volumeSetting.IsMuted}");
                AudioServer.SetBusMute(busIdx, volumeSetting.IsMuted);
                GameSettings.Instance.VolumeMuted[name] = volumeSetting.IsMuted;
                _anySettingChanged = true;
            };
        }

        _volumeSlidersInitialized = true;
    }

    //Generates a list of all relevant resolutions that should be possible to set the window to.
    private List<Vector2I> GenerateResolutionList()
    {
        // The HashSet drops duplicates, for example when the window size is already one of the
        // fixed sizes. After sorting by width, entries of equal width have no set order.
        var set = new HashSet<Vector2I>
        {
            new Vector2I(3840, 2160),
            new Vector2I(1920, 1080),
            new Vector2I(1720, 720),
            new Vector2I(1600, 900),
            new Vector2I(1366, 768),
            new Vector2I(1280, 720),
            new Vector2I(1024, 768),
            new Vector2I(800, 600)
        };

        // The current window size is always added, which lets SetSelectedResolutionAsWindowSize
        // find it in the rebuilt list.
        set.Add(DisplayServer.WindowGetSize());
        set.Add(DisplayServer.ScreenGetSize());
        for (var i = 0; i < DisplayServer.GetScreenCount(); i++)
        {
            set.Add(GetWindowedModeSize(i));
        }

        return set.OrderByDescending(r => r.X).ToList();
    }

    /// <summary>
    /// Gives the windowed size for the screen the window is on.
    /// </summary>
    private Vector2I GetWindowedModeSize()
    {
        var curr = DisplayServer.WindowGetCurrentScreen();
        return GetWindowedModeSize(curr);
    }

    /// <summary>
    /// Each side is 60 percent of the screen, rounded up. For example, a 1920 x 1080 screen gives
    /// 1152 x 648.
    /// </summary>
    private Vector2I GetWindowedModeSize(int screen)
    {
        var curr = DisplayServer.ScreenGetSize(screen);
        return new Vector2I(Mathf.CeilToInt(curr.X * 0.6f), Mathf.CeilToInt(curr.Y * 0.6f));
    }
}
