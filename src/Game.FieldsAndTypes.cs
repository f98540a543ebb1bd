/*
 * Declares the special field effect kinds and the player/NPC flag set, plus part of the Game
 * control's state. That state is inspector-exported text scene lists and card draw start/end
 * values, and lookup tables keyed by effect kind, player flags or counter type.
 */
using System;
using Godot;
using System.Collections.Generic;


public enum SpecialFieldEffectType
{
    BlackHole,
    Dragon,
    CatPaw,
    Cat_Player,
    Cat_Opponent,
    Snake_Player,
    Snake_Opponent,
    Crocodile,
    Shark,
    Stegosaurus
}

/// <summary>
/// Values combine as bits: Both is Player | NPC, which is 3, so one value can name either side or
/// both.
/// </summary>
[Flags]
public enum PlayerFlags : short
{
    None = 0,
    Player = 1,
    NPC = 2,
    Both = Player | NPC
}

public partial class Game : Control, IEvent, IView
{
    /// <summary>
    /// Each of these lists defaults to the same single scene path; being exported, the list can be
    /// replaced per scene in the inspector.
    /// </summary>
    [Export]
    public Godot.Collections.Array<string> _star3Texts = new Godot.Collections.Array<string>() { "res://Art/VFX/VFX_Text_Awesome.tscn" };

    [Export]
    public Godot.Collections.Array<string> _candy3Texts = new Godot.Collections.Array<string>() { "res://Art/VFX/VFX_Text_Awesome.tscn" };

    [Export]
    public Godot.Collections.Array<string> _draw3Texts = new Godot.Collections.Array<string>() { "res://Art/VFX/VFX_Text_Awesome.tscn" };

    [Export]
    public Godot.Collections.Array<string> _fever20Texts = new Godot.Collections.Array<string>() { "res://Art/VFX/VFX_Text_Awesome.tscn" };
    ///////////////////////////////////////////////////////////////////////////
    // VARS
    ///////////////////////////////////////////////////////////////////////////
    ///Generalizations
    [Export] public Vector2 CardDrawStartScale = new Vector2(0f, 0f);
    /// <summary>
    /// Start and end values come in pairs: scale from (0,0) to (1,1), rotation from 90 to -10.
    /// </summary>
    [Export] public Vector2 CardDrawEndScale = new Vector2(1f, 1f);
    [Export] public float CardDrawStartRotation = 90f;
    [Export] public float CardDrawEndRotation = -10f;

    public int OpponentMaxAmountCardPerTurn = -1;


    private readonly Dictionary<SpecialFieldEffectType, Node> _specialFieldEffects = new();
    /// <summary>
    /// Keyed by the flag value, so Both is a key of its own, separate from Player and NPC.
    /// </summary>
    private readonly Dictionary<PlayerFlags, CounterBar> _effectBars = new();

    /// <summary>
    /// The player, shared and opponent counter tables all start empty, and each table holds at most
    /// one Counter per Type.
    /// </summary>
    private readonly Dictionary<Type, Counter> _playerCounters = new()
    {
    };

    private readonly Dictionary<Type, Counter> _sharedCounters = new()
    {
    };

    private readonly Dictionary<Type, Counter> _opponentCounters = new()
    {
    };

    private Dictionary<string, PackedScene> _flowerEffects = new();
    private List<Control> _flowerContainers = new();

    [Signal]
    public delegate void BackButtonEventHandler();

    ///////////////////////////////////////////////////////////////////////////

    [Export] private bool _opponentGoesFirst = true;
    private List<AnimationPlayer> _flowerAnimationPlayers = new List<AnimationPlayer>();

    /// <summary>
    /// Carries one settable adjusted count as a result.
    /// </summary>
    public class InterceptAddCountersResult
    {
        public int AdjustedCountersCount { get; set; }
    }
}
