/*
 * Runs a clickable story-choice panel: hovering over TextPanel and pressing the left mouse button
 * pick which StyleBox the panel shows, and a left-button release while hovered plays a sound and
 * invokes OnClick. Hover state comes from the panel's mouse_entered and mouse_exited signals,
 * connected in _Ready. Press state comes from _Input, which sees every left-button event, not only
 * those over the panel. Every state change ends in UpdateStyleBox, so the panel's look always
 * follows the latest flags.
 */
using Godot;
using System.Runtime.CompilerServices;

[ScriptPath("res://Core/Story/StorySelectionUI.cs")]
public partial class StorySelectionUI : Control
{
    [Export] public RichTextLabel Text { get; set; }
    [Export] public RichTextLabel SubText { get; set; }
    [Export] public RichTextLabel ImageText { get; set; }
    [Export] public TextureRect Image { get; set; }
    [Export] public Control ImageContainer { get; set; }
    [Export] public Control SubTextContainer { get; set; }
    [Export] public MessageCard MessageCard { get; set; }
    [Export] public Control TextPanel { get; set; }
    [Export] public StorySelectionTooltip StorySelectionTooltip { get; set; }

    public System.Action OnClick { get; set; }
    public Tooltip CustomTooltip;
    private bool _isEnabled = true;
    /// <summary>
    /// Setting this restyles the panel at once, so a disabled choice shows its disabled style even
    /// while the pointer stays over it.
    /// </summary>
    public bool IsEnabled 
    { 
        get => _isEnabled;
        set 
        {
            _isEnabled = value;
            UpdateStyleBox();
        }
    }

    [Export] private StyleBox _styleDefault { get; set; }
    [Export] private StyleBox _styleDisabled { get; set; }
    [Export] private StyleBox _styleHover { get; set; }
    [Export] private StyleBox _stylePress { get; set; }

    private bool _isHovered;
    private bool _isPressed;

    public override void _Ready()
    {
        MessageCard.Visible = false;

        TextPanel.Connect("mouse_entered", new Callable(this, nameof(OnMouseEntered)));
        TextPanel.Connect("mouse_exited", new Callable(this, nameof(OnMouseExited)));

        UpdateStyleBox(); 
    }

    /// <summary>
    /// A press anywhere sets _isPressed, but the click only counts if the pointer is over the panel
    /// on release. A press on the panel followed by a release elsewhere therefore restyles without
    /// firing OnClick.
    /// </summary>
    public override void _Input(InputEvent @event)
    {
        if (@event is InputEventMouseButton mouseEvent)
        {
            if (mouseEvent.Pressed && mouseEvent.ButtonIndex == MouseButton.Left)
            {
                _isPressed = true;
                UpdateStyleBox(); 
            }

            if (!mouseEvent.Pressed && mouseEvent.ButtonIndex == MouseButton.Left)
            {
                if (_isHovered)
                {
                    OnPressed();
                }
                _isPressed = false;
                UpdateStyleBox();
            }
        }
    }

    private void OnPressed()
    {
        MusicManager.PlaySound("UI_Press");

        OnClick?.Invoke();
    }

    private void OnMouseEntered()
    {
        MusicManager.PlaySound("UI_Hover");

        _isHovered = true;
        UpdateStyleBox();
    }

    private void OnMouseExited()
    {
        _isHovered = false;
        UpdateStyleBox();
    }

    /// <summary>
    /// Priority is disabled, then pressed-and-hovered, then hovered, then default. A press made off
    /// the panel while the pointer later moves onto it still shows the press style until release.
    /// </summary>
    private void UpdateStyleBox()
    {
        if (!_isEnabled)
        {
            TextPanel.AddThemeStyleboxOverride("panel", _styleDisabled); 
            return;
        }

        if (_isPressed && _isHovered)
        {
            TextPanel.AddThemeStyleboxOverride("panel", _stylePress); 
        }
        else if (_isHovered)
        {
            TextPanel.AddThemeStyleboxOverride("panel", _styleHover);
        }
        else
        {
            TextPanel.AddThemeStyleboxOverride("panel", _styleDefault); 
        }
    }
}
