/*
 * Sets up one schedule bar from a core-loop section. Initialize shows the upcoming or past subtree
 * based on the state, then sets the textures and tooltip and starts the default animation. For
 * combat events, the section's extra state is read as JSON to find the opponent, whose portrait
 * and name are added. The passed texture is found by changing the event texture's path. Mouse
 * signals hooked up in _Ready keep IsHovered current.
 */
using System.Text.Json;
using Godot;

/// <summary>
///     A bar summarizing/hinting at a date's event type.
/// </summary>
public partial class ScheduleEvent : Control
{
    [Export] private Control _upcoming;
    [Export] private Control _past;

    [Export] private TextureRect _upcomingTexture;
    [Export] private AnimationPlayer _animationPlayer;

    [Export] private TextureRect _passedTexture;

    [Export] private Control _upcomingPortraitRoot;
    [Export] private Control _nameContainer;
    [Export] private RichTextLabel _nameLabel;

    public bool IsHovered { get; private set; }
    /// <summary>
    /// Stays None, with neither subtree shown, until Initialize calls SetState.
    /// </summary>
    public EState State { get; private set; } = EState.None;

    public override void _Ready()
    {
        MouseEntered += OnMouseEntered;
        MouseExited += OnMouseExited;
    }

    public override GodotObject _MakeCustomTooltip(string forText)
    {
        var tooltip = GD.Load<PackedScene>("res://Core/Tooltip/Tooltip.tscn").Instantiate<Tooltip>();

        // Returning null makes Godot fall back to its built-in tooltip.
        if (tooltip.UseDefaultTooltipInstead) return null;

        tooltip.RichTextLabel.Text = forText;
        return tooltip;
    }

    public void Initialize(CoreLoopSectionState section, EState state)
    {
        SetState(state);

        SetTextures(section);
        SetTooltip(section);
        _animationPlayer.Play("ScheduleEvent_Default_Animation");
    }

    private void OnMouseEntered()
    {
        IsHovered = true;
    }

    private void OnMouseExited()
    {
        IsHovered = false;
    }

    public void PlayHighlightAnimation()
    {
        _animationPlayer.Play("ScheduleEvent_Current_Start_Animation");
        // Queue plays the idle loop once the start animation finishes.
        _animationPlayer.Queue("ScheduleEvent_Current_Idle_Animation");
    }
    private void SetTextures(CoreLoopSectionState section)
    {
        var eventTexture = section.GetEventTexture();

        _upcomingTexture.Texture = eventTexture;

        // Schedule-selection events return here, so they get no portrait and no passed texture.
        if (section.EventId == EventTypes.ScheduleSelection)
        {
            return;
        }

        if (GameDb.EventsRepository.GetEventData(section.EventId).EventTypeId == EventTypes.Combat)
        {
            // AdditionalStateInfoObject must hold a serialized combat pool entry; its OpponentId
            // picks the portrait and name.
            var entry = JsonSerializer.Deserialize<CombatPoolRepository.CombatPoolEntry>(section.AdditionalStateInfoObject);
            var upcomingData = GameDb.OpponentRepository.GetOpponent(entry.OpponentId);

            var scene = RunInfo.IsLastDay
            ? GD.Load<PackedScene>("res://Content/Portraits/Portrait_Mystery.tscn")
            : GD.Load<PackedScene>(upcomingData.AvatarPath);

            _upcomingPortraitRoot.AddChild(scene.Instantiate());
            _upcomingPortraitRoot.Visible = true;

            _nameLabel.Text = Utu.Tr(upcomingData.Name);
            // On the last day the mystery portrait is shown and the name stays hidden.
            _nameContainer.Visible = !RunInfo.IsLastDay;
        }

        var eventTexturePassedPath = eventTexture.ResourcePath;
        eventTexturePassedPath = eventTexturePassedPath.Insert(eventTexturePassedPath.Length - "_Texture.png".Length, "_Passed");

        // If the derived passed texture can't be loaded, the placeholder sticker is used.
        _passedTexture.Texture = GD.Load<Texture2D>(eventTexturePassedPath)
        ?? GD.Load<Texture2D>("res://Art/Textures/Stickers/Sticker_Placeholder_Texture.png");
    }

    private void SetTooltip(CoreLoopSectionState section)
    {
        TooltipText = section.GetEventTooltip();
    }
    private void SetState(EState state)
    {
        _upcoming.Visible = state == EState.Upcoming;
        _past.Visible = state == EState.Past;
        State = state;
    }

    public enum EState
    {
        None,
        Upcoming,
        Past,
    }
}
