/*
 * Drives an animated fever meter: AddFever changes the clamped Fever total and recomputes the
 * multiplier at once. It then yields until _Process has eased the displayed value from the old
 * total to the new one, and only afterwards yields each subscribed handler's enumerator. The
 * shared fields _feverAnimationStart, _feverAnimationEnd and _t hand the transition from AddFever
 * to the per-frame visual updates. The bar, labels, textures, sounds and max-state graphics all
 * follow the animated value, not Fever, so they change only as the sweep passes each multiplier
 * boundary.
 */
using Godot;
using Godot.Collections;
using System;
using System.Linq;
using System.Collections;

[Tool]
public partial class FeverBar : Control
{
    [Export] TextureProgressBar _feverBar;
    [Export] Label _feverMeterLabel;
    [Export] OutLineLabel _feverMultiplierLabel;
    [Export] AnimationPlayer _feverAnimation;
    [Export] Curve _transitionCurve;
    [Export] PackedScene _addFeverVFX;
    [Export] Array<CompressedTexture2D> _progressBarTextures;
    [Export] Array<Control> _maxFeverGraphics;
    [Export] Array<Control> _notMaxFeverGraphics;

    /// <summary>
    /// Always within 0..MaxFever, because AddFever clamps it after every change.
    /// </summary>
    public int Fever { get; private set; } = 0;
    public int FeverMultiplier { get; private set; } = 1;
    // FeverMultiplier values by name; Lightning is the top multiplier (Fever at MaxFever).
    public enum FeverStates { MinusSnake = 1, NoChange = 2, Lightning = 4 }
    public int MaxFever = 30;

    double _feverAnimationStart = 0;
    double _feverAnimationEnd = 0;
    /// <summary>
    /// Interpolated fever shown on screen; it lags Fever until _t reaches 1.
    /// </summary>
    double _currentAnimationFever = 0;
    /// <summary>
    /// Multiplier as last shown; 0 until _Ready runs the first silent update.
    /// </summary>
    int _currentAnimationFeverMultiplier = 0;
    int _feverRequirementForMultiplierIncrease = 10;
    /// <summary>
    /// Transition progress from 0 to 1; AddFever resets it to 0 and UpdateProgressBarValue advances
    /// it each frame.
    /// </summary>
    float _t = 0;
    bool _resetAtEnd = false;

    public int FeverRequirementForMultiplierIncrease
    {
        get => _feverRequirementForMultiplierIncrease;
        set
        {
            _feverRequirementForMultiplierIncrease = value;
            // The setter can run before the bar is assigned, so MaxValue is only kept in step when
            // the bar exists.
            if (_feverBar != null)
                _feverBar.MaxValue = value;
        }
    }

    public enum FeverSource { None = 0, Player = 1, Opponent = 2 }
    /// <summary>
    /// Handlers return enumerators that AddFever yields in turn, each receiving the clamped
    /// absolute change.
    /// </summary>
    public event Func<int, IEnumerator> FeverChanged;
    public event Func<int, IEnumerator> PlayerIncreasedFever;
    public event Func<int, IEnumerator> PlayerDecreasedFever;
    public event Func<int, IEnumerator> OpponentIncreasedFever;
    public event Func<int, IEnumerator> OpponentDecreasedFever;

    public override void _Ready()
    {
        if (Engine.IsEditorHint()) return;
        _feverBar.Value = 0;
        UpdateFeverMultiplier();
        UpdateVisualizedMultiplier(true);
    }

    public override void _Process(double delta)
    {
        if (Engine.IsEditorHint()) return;
        UpdateFeverBarVisuals();
    }

    /// <summary>
    /// With Fever 28, MaxFever 30 and amount 5, Fever becomes 30, feverDiff is 2, and the increase
    /// handlers still fire because amount is positive.
    /// </summary>
    public IEnumerator AddFever(int amount, FeverSource source)
    {
        int originalFever = Fever;
        _feverAnimationStart = originalFever;

        Fever += amount;
        Fever = Mathf.Clamp(Fever, 0, MaxFever);

        int feverDiff = Mathf.Abs(Fever - originalFever);
        _feverAnimationEnd = Fever;
        _t = 0f;

        if (originalFever < Fever)
        {
            // The number pop-up is placed at the bar's current value, which is the old position
            // because the animation has not started yet.
            var vfxInstance = _addFeverVFX.Instantiate<VFX_Number_ChangeFever>();
            AddChild(vfxInstance);
            vfxInstance.Number.Text = amount.ToString();
            vfxInstance.AnimationPlayer.AnimationFinished += (name) =>
            {
                vfxInstance.QueueFree();
            };
            vfxInstance.AnimationPlayer.Play("VFX_Number_AddFever_Appear_Animation");
            vfxInstance.GlobalPosition = FeverBarValuePositionToGlobalPosition(_feverBar.Value);
        }

        UpdateFeverMultiplier();

        // Waits for UpdateProgressBarValue to finish the transition, so handlers see the bar
        // already settled.
        while (_t < 1f)
        {
            yield return null;
        }

        // Nothing fires when clamping left Fever unchanged, for example adding to an already full
        // bar.
        if (feverDiff == 0) yield break;

        if (FeverChanged != null)
            foreach (var action in FeverChanged.GetInvocationList().Cast<Func<int, IEnumerator>>())
                yield return action?.Invoke(feverDiff);

        // The increase or decrease event is picked by the sign of the requested amount; a None
        // source only triggers FeverChanged.
        if (source == FeverSource.Player)
        {
            if (amount > 0 && PlayerIncreasedFever != null)
                foreach (var action in PlayerIncreasedFever.GetInvocationList().Cast<Func<int, IEnumerator>>())
                    yield return action?.Invoke(feverDiff);
            else if (amount < 0 && PlayerDecreasedFever != null)
                foreach (var action in PlayerDecreasedFever.GetInvocationList().Cast<Func<int, IEnumerator>>())
                    yield return action?.Invoke(feverDiff);
        }
        else if (source == FeverSource.Opponent)
        {
            if (amount > 0 && OpponentIncreasedFever != null)
                foreach (var action in OpponentIncreasedFever.GetInvocationList().Cast<Func<int, IEnumerator>>())
                    yield return action?.Invoke(feverDiff);
            else if (amount < 0 && OpponentDecreasedFever != null)
                foreach (var action in OpponentDecreasedFever.GetInvocationList().Cast<Func<int, IEnumerator>>())
                    yield return action?.Invoke(feverDiff);
        }
    }

    private void UpdateFeverMultiplier()
    {
        // Integer division gives one step per full requirement: Fever 25 with requirement 10 gives
        // 25/10 + 1 = 3.
        FeverMultiplier = (Fever / FeverRequirementForMultiplierIncrease) + 1;
        if (FeverMultiplier >= 4) Achievement.HaveFeverMultGoToFour.Progress();
    }

    private void UpdateFeverBarVisuals()
    {
        UpdateProgressBarValue();
        UpdateVisualizedMultiplier();
        UpdateFeverMeterLabelPosition();
        UpdateFeverMeterLabelVisibility();
        UpdateBarTextures();
        CheckAndSetMaxFeverGraphics();
    }

    private void CheckAndSetMaxFeverGraphics()
    {
        // The top multiplier comes from MaxFever: 30/10 + 1 = 4 with the default values.
        var isMax = _currentAnimationFeverMultiplier == ((MaxFever / FeverRequirementForMultiplierIncrease) + 1);
        foreach (var item in _maxFeverGraphics) item.Visible = isMax;
        foreach (var item in _notMaxFeverGraphics) item.Visible = !isMax;
    }

    private void UpdateBarTextures()
    {
        // Multiplier 1 uses the first texture; multipliers beyond the array keep the last texture
        // set.
        var textureIndex = _currentAnimationFeverMultiplier - 1;
        if (textureIndex < _progressBarTextures.Count)
            _feverBar.TextureProgress = _progressBarTextures[textureIndex];
    }

    private void UpdateVisualizedMultiplier(bool silent = false)
    {
        // Uses the animated value, so the multiplier label and sounds change as the sweep passes
        // each boundary, not when AddFever runs.
        var visualizedFever = (int)_currentAnimationFever;
        var visualizedMultiplier = (visualizedFever / FeverRequirementForMultiplierIncrease) + 1;
        _feverMultiplierLabel.Text = $"{visualizedMultiplier}";

        string animationName = $"FeverBar_Level{visualizedMultiplier}_Animation";
        if (_feverAnimation.HasAnimation(animationName))
        {
            _feverAnimation.Play(animationName);
        }

        if (!silent && _currentAnimationFeverMultiplier < visualizedMultiplier)
        {
            // The increase sound uses the previous multiplier as its stream index: going from 2 to
            // 3 uses index 1.
            MusicManager.SetStreamArrayIndex("FeverBar_Multiplier_Increase", _currentAnimationFeverMultiplier - 1);
            MusicManager.PlaySound("FeverBar_Multiplier_Increase");
        }
        else if (!silent && _currentAnimationFeverMultiplier > visualizedMultiplier)
        {
            MusicManager.PlaySound("FeverBar_Multiplier_Decrease");
        }

        _currentAnimationFeverMultiplier = visualizedMultiplier;
    }

    private void UpdateProgressBarValue()
    {
        if (_t >= 1f) return;

        // Scaled by game speed, so a transition lasts 1/GameSpeed seconds.
        _t += (float)(GetProcessDeltaTime() * GameSettings.Instance.GameSpeed);

        if (_t >= 1f)
        {
            _t = 1f;
            _currentAnimationFever = _feverAnimationEnd;
        }
        else
        {
            // The curve reshapes the easing; with start 5, end 15 and a sample of 0.5, the shown
            // fever is 10.
            _currentAnimationFever = _feverAnimationStart + (_feverAnimationEnd - _feverAnimationStart) * _transitionCurve.Sample(_t);
        }

        // The bar shows progress within the current multiplier step: 25 shows 5 of 10. At MaxFever
        // it shows full instead of wrapping to 0.
        _feverBar.Value = _currentAnimationFever >= MaxFever - double.Epsilon ? FeverRequirementForMultiplierIncrease : _currentAnimationFever % FeverRequirementForMultiplierIncrease;
        _feverMeterLabel.Text = $"{(int)_feverBar.Value}";
    }

    private void UpdateFeverMeterLabelVisibility()
    {
        // Hidden at empty and full, where the number would sit at the bar's ends.
        _feverMeterLabel.Visible = (_feverBar.Value != 0 && (_feverBar.Value != FeverRequirementForMultiplierIncrease));
    }

    private void UpdateFeverMeterLabelPosition()
    {
        _feverMeterLabel.GlobalPosition = FeverBarValuePositionToGlobalPosition(_feverBar.Value);
    }

    private Vector2 FeverBarValuePositionToGlobalPosition(double feverBarValue)
    {
        Vector2 barGlobalPos = _feverBar.GlobalPosition;
        // The value's fraction of the step, times the bar width scaled by this control: width 200,
        // scale 1 and value 5 of 10 give +100.
        barGlobalPos.X += _feverBar.Size.X * Scale.X * ((float)feverBarValue / FeverRequirementForMultiplierIncrease);
        // Shifts left by the label's scaled width so its right edge lines up with the value point.
        barGlobalPos.X -= _feverMeterLabel.Size.X * _feverMeterLabel.Scale.X;
        barGlobalPos.Y = _feverMeterLabel.GlobalPosition.Y;
        return barGlobalPos;
    }
}
