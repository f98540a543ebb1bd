/*
 * Shows a credits screen that raises Back from its back button, or when the left mouse button is
 * released over a chosen area, and opens a licenses panel on demand. The hover flag is static, so
 * every Credits instance shares it.
 */
using Godot;
using System;

public partial class Credits : Control
{  
    [Export] private BackButton _backButton;
    [Export] private UITextureButton _licenseButton;
    [Export] private Control _areaToClick;

    private Licenses _licenceMenu;
    private PackedScene _licenceScene;

    
    public static bool IsHovered { get; private set; }

    public event Action Back;

    public override void _Ready()
    {
        _areaToClick.Connect(Control.SignalName.MouseEntered, Callable.From(OnMouseEnteredButton));
        _areaToClick.Connect(Control.SignalName.MouseExited,  Callable.From(OnMouseExitedButton));
        
        if (_licenceScene == null)
        {
            _licenceScene = GD.Load<PackedScene>("res://Core/Credits/Licenses.tscn");
        }

        _licenseButton.Pressed += OnLicensePressed;
        _backButton.Pressed += () => { Back?.Invoke(); };
    }

    private void OnLicensePressed()
    {
        if (_licenceMenu == null)
        {
            // This runs only on the first press. The panel's Back hides it rather than freeing it,
            // so later presses reuse the same instance.
            _licenceMenu = _licenceScene.Instantiate<Licenses>();
            _licenceMenu.Back += () => { _licenceMenu.Visible = false; };
            AddChild(_licenceMenu);
        }
        
        _licenceMenu.Visible = true;
    }
    
    private void OnMouseEnteredButton() { IsHovered = true; }
    private void OnMouseExitedButton() { IsHovered = false; }

    public override void _Input(InputEvent @event)
    {
        if (IsHovered)
        {
            // This reacts to the release of the left button, not to the press.
            if (@event is InputEventMouseButton { Pressed: false, ButtonIndex: MouseButton.Left }) { Back?.Invoke(); }
        }
    }
}
