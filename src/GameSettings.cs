using System.Collections;
using System.Collections.Generic;
using System.IO;
using Godot;
using System.Text.Json;
using System.Text.Json.Serialization;
using FileAccess = Godot.FileAccess;

public class GameSettings
{
    /// <summary>
    /// These base font sizes are later scaled by TextSizeMultiplier.
    /// </summary>
    private static readonly int DefaultFontSize = 27;
    private static readonly int AsiaDefaultFontSize = 30;

    /// <summary>
    /// These bounds clamp the scaled font size in FontSize.
    /// </summary>
    private static readonly int MinFontSize = 20;
    private static readonly int MaxFontSize = 50;

    [JsonIgnore]
    private const string SaveFilePath = "user://settings.save";

    public static GameSettings Instance { get; private set; }
    /// <summary>
    /// Linear volume for each audio bus name as configured at startup, before any saved settings
    /// are applied.
    /// </summary>
    public static Dictionary<string, double> VolumeSettingDefaults { get; set; }

    /// <summary>
    /// A second call does nothing once Instance exists.
    /// </summary>
    public static IEnumerator Initialize()
    {
        if (Instance != null)
        {
            yield break;
        }
        
        Utu.LoadLocalization(true);
        VolumeSettingDefaults = new Dictionary<string, double>();
        // Bus volumes are stored in dB, so each is converted to a linear value before it is
        // recorded as the default.
        for (int i = 0; i < AudioServer.BusCount; i++)
        {
            var busName = AudioServer.GetBusName(i);
            var defaultVolume = VolumeSetting.DbToLinear(AudioServer.GetBusVolumeDb(i));
            VolumeSettingDefaults.Add(busName, defaultVolume);
        }

        DeleteOverrideCfg();
        ProjectSettings.SetSetting("display/window/borderless", false);
        // Instance is assigned before Load finishes, so until then it holds constructor defaults.
        Instance = new GameSettings()
        {
            LanguageCode = TranslationServer.Singleton.GetLocale()
        };
        yield return Instance.Load(updateWindow: true);
        GD.Print("Using locale: " + TranslationServer.Singleton.GetLocale());
    }
    
    public int WindowMode { get; set; }
    /// <summary>
    /// Resolution and display defaults come from the live window, so an object built before the
    /// window settles records whatever size it has at that moment.
    /// </summary>
    public int ResolutionX { get; set; } = DisplayServer.WindowGetSize().X;
    public int ResolutionY { get; set; } = DisplayServer.WindowGetSize().Y;
    public float GameSpeed { get; set; } = 1;
    public bool CardContinueButton { get; set; } = true;
    public float TextSizeMultiplier { get; set; } = 1;
    public float MouseSensitivity { get; set; } = 1;
    /// <summary>
    /// With a base of 27 and a multiplier of 1.5, 40.5 truncates to 40; a multiplier of 2 gives 54,
    /// which is clamped to 50.
    /// </summary>
    public int FontSize => (int)Mathf.Clamp(_useFontSize * TextSizeMultiplier, MinFontSize, MaxFontSize);
    public bool HoldingDownButtons { get; set; } = true;
    public float TooltipDelay { get; set; } = 0.1f;
    public bool UsingMouseWheel { get; set; } = true;
    public bool LanguageSelected { get; set; }
    public string LanguageCode { get; set; } 
    public DifficultyLevel DifficultyLevel { get; set; } = DifficultyLevel.Normal;
    
    public int Display { get; set; } = DisplayServer.WindowGetCurrentScreen();
    public bool UseCustomCursor { get; set; } = true;
    public bool ReduceTokenVisuals { get; set; }

    public Dictionary<string, double> VolumeSettings { get; set; }
    public Dictionary<string, bool> VolumeMuted { get; set; }
    
    /// <summary>
    /// This field is private, so it is not written to the JSON file; the constructor recomputes it
    /// from the current locale.
    /// </summary>
    private int _useFontSize;

    /// <summary>
    /// Each bus starts at its recorded default volume and unmuted.
    /// </summary>
    public GameSettings()
    {
        VolumeSettings = new Dictionary<string, double>();
        VolumeMuted = new Dictionary<string, bool>();
        foreach (var setting in VolumeSettingDefaults)
        {
            VolumeSettings.Add(setting.Key, setting.Value);
            VolumeMuted.Add(setting.Key, false);
        }

        var locale = TranslationServer.Singleton.GetLocale();
        // Japanese and Chinese use a larger base font size of 30 instead of 27.
        var nonWesternLetters = locale is "ja" or "zh_Hans" or "zh_Hant";
        _useFontSize = nonWesternLetters ? AsiaDefaultFontSize : DefaultFontSize;
    }
    
    /// <summary>
    /// The locale changes only when LanguageCode is a known locale and differs from the current
    /// one.
    /// </summary>
    public IEnumerator Apply(bool updateWindow)
    {
        if (Utu.TryGetLocaleData(LanguageCode, out var _) && TranslationServer.Singleton.GetLocale() != LanguageCode)
        {
            TranslationServer.Singleton.SetLocale(LanguageCode);
            GD.Print("Changed locale: " + TranslationServer.Singleton.GetLocale());
        }

        // WindowMode 1 and 2 both map to windowed, and 2 is made borderless in
        // UpdateBorderlessMode. Any other value, including 0, means exclusive fullscreen.
        var windowMode = WindowMode switch
        {
            1 => DisplayServer.WindowMode.Windowed,
            2 => DisplayServer.WindowMode.Windowed,
            _ => DisplayServer.WindowMode.ExclusiveFullscreen
        }; 
        
        if (updateWindow)
        {
            yield return UpdateWindow();
        }

        ProjectSettings.SetSetting("display/window/size/width", ResolutionX);
        ProjectSettings.SetSetting("display/window/size/height", ResolutionY);
        ProjectSettings.SetSetting("display/window/size/mode", (int)windowMode);
        
        // Update volume
        for (var i = 0; i < AudioServer.BusCount; i++)
        {
            // Every current bus name must be present in both dictionaries, which after Load come
            // from the saved file; otherwise the indexer throws.
            var newVolume = VolumeSettings[AudioServer.GetBusName(i)];
            var newMuted = VolumeMuted[AudioServer.GetBusName(i)];
            
            AudioServer.SetBusMute(i, newMuted);
            AudioServer.SetBusVolumeDb(i, VolumeSetting.LinearToDB(newVolume));
        }
        
        // Every Apply writes the settings file.
        Save();
    }

    public void StartUpdateWindow()
    {
        CoroutineRunner.Run(UpdateWindow());
    }
    
    private static void DeleteOverrideCfg()
    {
        //Deletes override.cfg if it exists so changes to the window are made permanent.
        try
        {
            string path = "user://override.cfg";
            string globalPath = ProjectSettings.GlobalizePath(path);
            if (FileAccess.FileExists(path))
                DirAccess.RemoveAbsolute(globalPath);
        }
        catch
        {
        }
    }

    /// <summary>
    /// A portrait resolution is forced to a windowed 16:9 height. For example, 1080x1920 becomes
    /// 1080x607 in mode 1.
    /// </summary>
    private void SanitizeSettings()
    {
        if (ResolutionY > ResolutionX)
        {
            ResolutionY = (int)(ResolutionX / 1.777f);
            WindowMode = 1;
        }
    }
    
    /// <summary>
    /// Sanitizing runs first, so windowMode is derived from the corrected WindowMode.
    /// </summary>
    public IEnumerator UpdateWindow()
    {
        SanitizeSettings();
        var windowMode = WindowMode switch
        {
            1 => DisplayServer.WindowMode.Windowed,
            2 => DisplayServer.WindowMode.Windowed,
            _ => DisplayServer.WindowMode.ExclusiveFullscreen
        };

        yield return UpdateBorderlessMode();
        
        // Borderless mode already set itself windowed on its screen and took the screen's size, so
        // the screen and mode calls are skipped for it.
        if (WindowMode != 2)
        {
            DisplayServer.WindowSetCurrentScreen(Display);
            DisplayServer.WindowSetMode(windowMode);
        }

        var newSize = new Vector2I(ResolutionX, ResolutionY);
        DisplayServer.WindowSetSize(newSize);
        // Centers the window on its screen. On a 1920x1080 screen at (0,0), a 1280x720 window gets
        // offset (640,360) halved, which places it at (320,180).
        if (WindowMode == 1)
        {
            var display = Display;
            var windowPos = DisplayServer.ScreenGetPosition(display);
            var possibleOffset = DisplayServer.ScreenGetSize(display) - newSize;
            windowPos += new Vector2I((int)(possibleOffset.X / 2f), (int)(possibleOffset.Y / 2f));
            DisplayServer.WindowSetPosition(windowPos);
        }
        GD.Print($"Resolution changed to: {ResolutionX} x {ResolutionY}");
    }

    /// <summary>
    /// Sets the borderless flag for every mode. Only mode 2 goes on to fill the whole chosen
    /// screen, which overwrites the saved resolution with that screen's size.
    /// </summary>
    private IEnumerator UpdateBorderlessMode()
    {
        DisplayServer.WindowSetFlag(DisplayServer.WindowFlags.Borderless, WindowMode == 2);
        
        if (WindowMode != 2)
        {
            yield break;
        }
        
        DisplayServer.WindowSetMode(DisplayServer.WindowMode.Windowed);
        var display = Display;
        var borderlessResolution = DisplayServer.ScreenGetSize(display);
        var windowPos = DisplayServer.ScreenGetPosition(display);
        
        DisplayServer.WindowSetPosition(windowPos);
        ResolutionX = borderlessResolution.X;
        ResolutionY = borderlessResolution.Y;
    }
    
    /// <summary>
    /// Serializes all public properties, including the computed FontSize, and replaces the file
    /// contents.
    /// </summary>
    public void Save()
    {
        using var saveFile = FileAccess.Open(SaveFilePath, FileAccess.ModeFlags.Write);
        var options = new JsonSerializerOptions() { WriteIndented = true };
        string stringPropertyList = JsonSerializer.Serialize(this, options);
        saveFile.StoreString(stringPropertyList);
    }

    /// <summary>
    /// Returns fresh defaults that keep only the current language choice.
    /// </summary>
    public GameSettings GetDefaultSettings()
    {
        return new GameSettings()
        {
            LanguageSelected = this.LanguageSelected,
            LanguageCode = this.LanguageCode
        };
    }
    
    public bool SaveExists()
    {
        return FileAccess.FileExists(SaveFilePath);
    }
    
    /// <summary>
    /// On first launch the current values are written first, so the read that follows always finds
    /// a file.
    /// </summary>
    public GameSettings GetSavedSettings()
    {
        if (!FileAccess.FileExists(SaveFilePath))
        {
            Save();
        }
        
        using var saveFile = FileAccess.Open(SaveFilePath, FileAccess.ModeFlags.Read);
        string jsonString = saveFile.GetAsText();
        return JsonSerializer.Deserialize<GameSettings>(jsonString);
    }

    /// <summary>
    /// Fields are copied one by one, so any setting not listed here keeps its current value instead
    /// of the saved one.
    /// </summary>
    public IEnumerator Load(bool updateWindow)
    {
        var save = GetSavedSettings();
        LanguageSelected = save.LanguageSelected;
        LanguageCode = save.LanguageCode;
        Display = save.Display;
        WindowMode = save.WindowMode;
        ResolutionX = save.ResolutionX;
        ResolutionY = save.ResolutionY;
        GameSpeed = save.GameSpeed;
        VolumeSettings = save.VolumeSettings;
        VolumeMuted = save.VolumeMuted;
        GameSpeed = save.GameSpeed;
        TextSizeMultiplier = save.TextSizeMultiplier;
        MouseSensitivity = save.MouseSensitivity;
        HoldingDownButtons = save.HoldingDownButtons;
        UsingMouseWheel = save.UsingMouseWheel;
        UseCustomCursor = save.UseCustomCursor;
        CardContinueButton = save.CardContinueButton;
        DifficultyLevel = save.DifficultyLevel;
        TooltipDelay = save.TooltipDelay;
        ReduceTokenVisuals = save.ReduceTokenVisuals;
        yield return Apply(updateWindow);
    }
}
