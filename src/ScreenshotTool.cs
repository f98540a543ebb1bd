/*
 * Saves an image of the window's rendered frame to disk, either on an F12 press or when
 * TakeScreenshot is called; the setters change the name, folder and format later saves use.
 * TakeScreenshot waits until the frame is drawn, builds a timestamped file name, adds a numeric
 * suffix until no file has that name, then saves in the chosen format. _Ready stores the node in
 * the static Instance.
 */
using Godot;

public partial class ScreenshotTool : Node
{
	[Export] private string _name;
	[Export(PropertyHint.GlobalDir)] private string _savePath;
	[Export(PropertyHint.None, "Supported types png, exr, jpg and webp")] private SupportedFiles _fileType = SupportedFiles.png;
    [Export] private bool _changeRenderResolution;
    [Export] private Vector2I _renderResolution;
    public static ScreenshotTool Instance;

    public enum SupportedFiles
    {
        png,
        exr,
        jpg,
        webp
    }

    public void SetName(string name) => _name = name;
    public void SetPath(string path) => _savePath = path;
    public void SetFileType(string typeName) 
    {
        // Names that do not parse leave the current format unchanged.
        if (System.Enum.TryParse<SupportedFiles>(typeName, out var result))
        {
	        _fileType = result;
        }
	}

    public override void _Ready()
    {
        Instance = this;
    }

	public async void TakeScreenshot(string overrideName = null)
    {
        var window = GetViewport().GetWindow();
        var name = overrideName ?? _name;

        // Waits for the rendering server to finish drawing, so the image holds a completed frame.
        await ToSignal(RenderingServer.Singleton, RenderingServerInstance.SignalName.FramePostDraw);
        var img = window.GetTexture().GetImage();

        var timeDict = Time.GetDatetimeDictFromSystem();
        // The parts are not zero-padded, so a single-digit month or hour adds one character.
        var dt = $"{timeDict["year"]}-{timeDict["month"]}-{timeDict["day"]}-{timeDict["hour"]}-{timeDict["minute"]}-{timeDict["second"]}";
        var path = $"{_savePath}/{name}_{dt}";
        //check for path already exists -> append _x till file does not exist
        int i = 0;
        string append = "";
        // Tries the bare name first, then "_1", "_2" and so on until no such file exists.
        while (FileAccess.FileExists($"{path}{append}.{_fileType}"))
        {
            i += 1;
            append = "_" + i.ToString();
        }

        path = $"{path}{append}.{_fileType}";
        // The enum name doubles as the extension, so png writes ".png".
        switch (_fileType)
        {
            case SupportedFiles.png:
                img.SavePng(path);
                break;
            case SupportedFiles.exr:
                img.SaveExr(path, false);
                break;
            case SupportedFiles.jpg:
                img.SaveJpg(path);
                break;
            case SupportedFiles.webp:
                img.SaveWebp(path);
                break;
            default:
                throw new System.InvalidOperationException("Unsupported screenshot format.");
        }
    }

    public override void _Input(InputEvent @event)
    {
        if (@event is InputEventKey { Pressed: true, Keycode: Key.F12 })
        {
	        // The fixed name "Screenshot" replaces the exported _name for key presses.
	        TakeScreenshot("Screenshot");
        }
    }
}
