/*
 * Drives a tug-of-war favor bar. Positive values favor the player, negative values favor the
 * opponent, and the range runs from minus the player cap to the opponent cap. AddFav is a
 * coroutine: intercept handlers may first change the amount, then one point sprite flies per unit,
 * and each landing steps _visualFav by one. Only after that is the full amount committed to Fav
 * and the gain and loss event coroutines run. UpdateFavorBar records a transition from the bar's
 * current value to _visualFav, and _Process moves the bar along the end indicator's animation
 * curve.
 */
using Godot;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class FavBar : Control
{
	[Export] public ObjectFocusPoint BarIndicatorFocusPoint;
	[Export] private TextureProgressBar _favBar;
	[Export] private OutLineLabel _playerFavCapLabel;
	[Export] private OutLineLabel _opponentFavCapLabel;
	[Export] private Control _middlePoint;
    [Export] private Label _favLabel;
	[Export] private Control _endIndicator;
	[Export] private Control _hiddenProgressBarTarget;
	[Export] private LabelSettings _playerIndicatorLabelSettings;
	[Export] private LabelSettings _opponentIndicatorLabelSettings;
	[Export] private LabelSettings _neutralIndicatorLabelSettings;
	[Export] private Node2D _stegosaurusFieldEffect;
	private Control _opponentWinningVFX;
	private Control _playerWinningVFX;
	[Export] private TextureRect _endIndicatorStar;
	[Export] private Texture2D _starTexturePlayerWin;
	[Export] private Texture2D _starTextureOpponentWin;
	[Export] private Texture2D _starTexttyreNeutral;
	[Export] public CurveAnimator FavCurveAnimator;
	[Export] public CurveAnimator ProgressBarCurveAnimator;
	[Export] private double _defaultFavTravelInterval = 0.2;
	[Export] public AnimationPlayer AnimationPlayer;
	[Export] public Control SnakeEffect_Player;
	[Export] public Control SnakeEffect_Opponent;

	private int _fav;

	/// <summary>
	/// The setter copies the new value into _visualFav clamped to the caps, but stores _fav
	/// unclamped, so Fav can pass a cap.
	/// </summary>
	public int Fav {
		get => _fav;
		private set {
			_visualFav = value;
			_visualFav = Mathf.Clamp(_visualFav, _minFav, _maxFav);
			_fav = value;
		}
	}

	/// <summary>
	/// True only when Fav sits one above the lower cap, e.g. Fav -9 with caps -10 and 10.
	/// </summary>
	public bool PlayerIsOnePointAwayFromLosing() => Fav - 1 == _minFav;

	public int PlayerTotalFav => Mathf.Abs(_minFav);
	public int OpponentTotalFav => _maxFav;
	private int _maxFav = 10;
	private int _minFav = -10;
	private int _visualFav;
	private double _time = 0;
	private int _stopCounter = 0;
	private double _transitionStart;
	private double _transitionEnd;
	private CurveObject _transitionCurve;

	public int StopCounter {
		get => _stopCounter;
		set {
			if(Engine.IsEditorHint())
				return;
			_stopCounter = value;
			UpdateStopCounterVisuals();
		}
	}
	public void UpdateStopCounterVisuals() {
		// The node is shown only while rounds remain, and it must have a child Label named
		// "Number".
		_stegosaurusFieldEffect.Visible = _stopCounter > 0;
		(_stegosaurusFieldEffect.GetNode("Number") as Label).Text = _stopCounter.ToString();
	}

	#region Intercept method

	/// <summary>
	/// Each handler gets the absolute amount and a flag that is true when the gain goes to the
	/// opponent. It returns a coroutine to run and a result whose AdjustedPoints replaces the
	/// amount, keeping its sign.
	/// </summary>
	public event Func<int, bool, (IEnumerator Resolver, InterceptResult Result)> InterceptPointGains;
	public class InterceptResult {
		public int AdjustedPoints { get; set; }
	}


	#endregion


    #region Events

	public event Func<int, IEnumerator> PlayerGainedPoints;
	public event Func<int, IEnumerator> OpponentGainedPoints;
	public event Func<int, IEnumerator> PlayerLostPoints;
	public event Func<int, IEnumerator> OpponentLostPoints;


    #endregion


    #region engineMethodes

    public override void _Ready()
	{
		if(Engine.IsEditorHint())
			return;
		Fav = 0;
		_favBar.Value = 0;

		_opponentWinningVFX = GetNode<Control>("%VFX_FavBar_Opponent");
		_playerWinningVFX = GetNode<Control>("%VFX_FavBar_Player");
    }

    public override void _Process(double delta)
	{
		if(Engine.IsEditorHint())
			return;
		// When the curve's T reaches 1, the bar snaps to the end value and rechecks indicator
		// visibility. Before that it interpolates using CurveX sampled at T.
		if(_transitionCurve != null) 
			if(_transitionCurve.T >= 1f) {
			    _favBar.Value = _transitionEnd;
				UpdateEndIndicatorVisibility();
			}
			else if(_transitionEnd != _transitionStart)
				_favBar.Value = _transitionStart + (_transitionEnd - _transitionStart) * ProgressBarCurveAnimator.CurveX.Sample((float)(_transitionCurve.T));
	}
    #endregion

    #region animationChanger

    /// <summary>
    /// The player cap is stored negated in _minFav, so it is passed back as -_minFav to keep that
    /// side unchanged.
    /// </summary>
    public void SetFavCap(int amount, bool isPlayer = true) {
		if(isPlayer)
            SetFavCaps(amount, _maxFav);
        else
            SetFavCaps(-_minFav, amount);
    }

    public void SetFavCaps(int player, int opponent) {
        _minFav = -player;
        _maxFav = opponent;
		_favBar.MaxValue = _maxFav;
		_favBar.MinValue = _minFav;

		// With caps 10 and 10 and Fav 0, the middle point lands halfway across the bar's width.
		var pos = _middlePoint.Position;
		pos.X = FavBarPositionToRelativePosition(Fav).X;
		_middlePoint.Position = pos;

		_playerFavCapLabel.Text = Math.Abs(_minFav).ToString();
		_opponentFavCapLabel.Text = _maxFav.ToString();

		// Resetting to 0 makes the following UpdateFavorBar animate from 0 to the current
		// _visualFav.
		_favBar.Value = 0;

		UpdateEndIndicatorLabelSettings();
		UpdateFavorBar();
	}

	/// <summary>
	/// Skips the stop counter, intercepts, point sprites and events, and commits the amount at
	/// once.
	/// </summary>
	public void AddFavWithoutAnyTriggers(int amount) {
		Fav += amount;
		UpdateFavorBar();
	}

    #endregion

    #region InterfaceMethodes

    public void StartSuddenShowdown() {
		AnimationPlayer.Play("FavBar_SuddenShowdown_Animation");
	}

    public IEnumerator AddFav(int amount, IEnumerable<Control> from)
	{
		if(StopCounter > 0)
			yield break;

		//InterceptPointGains
		if(InterceptPointGains != null) {
			// Handlers run in order, and each sees the amount already adjusted by the previous
			// one. A zero amount ends the coroutine with no points added.
			foreach(var e in InterceptPointGains.GetInvocationList().Cast<Func<int, bool, (IEnumerator Resolver, InterceptResult Result)>>()) {
				if(amount == 0)
					yield break;
				bool isPlayer = amount > 0;
				var result = e?.Invoke(Mathf.Abs(amount), !isPlayer);
				// The handler's resolver coroutine finishes before its AdjustedPoints is read.
				yield return result.Value.Resolver;
				amount = isPlayer ? result.Value.Result.AdjustedPoints : -result.Value.Result.AdjustedPoints;
			}
			if(amount == 0)
				yield break;
		}

		var fromArray = from.ToArray();

		List<FavPoint> points = new List<FavPoint>();
		var favPointScene = GD.Load<PackedScene>("res://Core/FavPoint/FavPoint.tscn");

		// Uses amount/20 clamped to 0..0.9, so any negative amount gives factor 1. Amount 10 gives
		// 1 - 0.5^3.5 ≈ 0.91, an interval of about 0.18. Amount 18 or more gives about 0.31, an
		// interval of about 0.06.
		var normalizedAmount2 = 1.0 - Math.Pow(Math.Clamp(amount / 20.0, 0, 0.9), 3.5);
		double travelInterval = _defaultFavTravelInterval * normalizedAmount2;


		// Sprites are capped by the number of source controls, so fewer landings than points may
		// happen, and the full amount is still committed afterwards.
		for (int i = 0; i < Mathf.Abs(amount) && i < fromArray.Length; i++)
        {
			var point = favPointScene.Instantiate<FavPoint>();
			point.FavPointData = new FavPointData();
			point.Play_Appear();
			AddChild(point);
			points.Add(point);
			point.GlobalPosition = fromArray[i].GlobalPosition + fromArray[i].Size/2;
			// Later points get smaller values. With interval 0.2, i=0 gives 1, i=1 gives about
			// 0.83 and i=4 gives about 0.56.
			FavCurveAnimator.Animate(point, BarIndicatorFocusPoint, 1
				/ (1.0 + (travelInterval * i)));
			point.ZIndex = 1000;
        }

		bool firstPointReachedGoal = false;
		while (points.Count > 0)
		{

			// Iterating backwards keeps RemoveAt from skipping the next element. The outer loop
			// polls once per frame until every sprite has stopped animating.
			for (int i = points.Count - 1; i >= 0; i--)
			{
				var favPoint = points[i];
				if (!FavCurveAnimator.IsAnimating(favPoint))
				{
					points.RemoveAt(i);
					if(!firstPointReachedGoal) {
						firstPointReachedGoal = true;
						// The sound plays only once per call, chosen by the absolute amount.
						PlayFavBarSound(amount);
					}
					favPoint.Play_Disappear();
					favPoint.AutoDestroy = true;
					AnimationPlayer.Stop();
                    AnimationPlayer.Play("FavBar_Gain_Animation");
					// Each landed sprite moves the visual value one step toward the gaining side,
					// clamped to the caps.
					if (amount > 0)
						_visualFav++;
					else if (amount < 0)
						_visualFav--;
					_visualFav = Mathf.Clamp(_visualFav, _minFav, _maxFav);
					UpdateFavorBar();
				}
			}

			yield return null;
		}
        int oldFav = Fav;
		Fav += amount;
		UpdateFavorBar();
		// Fav is stored unclamped, so diff is the absolute value of amount.
		var diff = Mathf.Abs(Fav - oldFav);
		// A positive amount runs every PlayerGainedPoints handler and then every
		// OpponentLostPoints handler, waiting for each coroutine in turn. A negative amount runs
		// the opponent-gain then player-loss handlers.
		if (amount > 0)
		{
			if (PlayerGainedPoints != null)
				foreach (var e in PlayerGainedPoints.GetInvocationList().Cast<Func<int, IEnumerator>>())
				{
					yield return e?.Invoke(diff);
				}
			if (OpponentLostPoints != null)
				foreach (var e in OpponentLostPoints.GetInvocationList().Cast<Func<int, IEnumerator>>())
				{
					yield return e?.Invoke(diff);
				}
		}
		else if (amount < 0)
		{
			if (OpponentGainedPoints != null)
				foreach (var e in OpponentGainedPoints.GetInvocationList().Cast<Func<int, IEnumerator>>())
				{
					yield return e?.Invoke(diff);
				}
			if (PlayerLostPoints != null)
				foreach (var e in PlayerLostPoints.GetInvocationList().Cast<Func<int, IEnumerator>>())
				{
					yield return e?.Invoke(diff);
				}
		}
    }

	private void PlayFavBarSound(int amount)
	{
		int points = Math.Abs(amount);

		// Up to 10 points plays the small sound, 11 to 25 the medium sound, and anything larger
		// the big one.
		if(points <= 10)
		{
			MusicManager.PlaySound("Fav_FavBar_Small");
		}
		else if(points <= 25)
		{
			MusicManager.PlaySound("Fav_FavBar_Medium");
		}
		else 
		{
			MusicManager.PlaySound("Fav_FavBar_Big");
		}
	}

	public void ResetEffects()
	{
		StopCounter = 0;
	}

	public void SetStop(int roundCount)
	{
		StopCounter = roundCount;
	}

	#endregion

    #region Utility

    public bool IsPlayerInLead()
	{
		return Fav > 0;
	}

	public bool IsOpponentInLead()
	{
		return Fav < 0;
	}

	public bool IsEven()
	{
		return Fav == 0;
	}

	/// <summary>
	/// Win checks read the committed Fav rather than _visualFav, so they count as won only once
	/// AddFav finishes.
	/// </summary>
	public bool HasPlayerWon() {
		return Fav >= _maxFav;
	}

	public bool HasOpponentWon() {
		return Fav <= _minFav;
	}

	public bool IsMatchOver() {
		return HasPlayerWon() || HasOpponentWon();
	}

	private void UpdateFavorBar() {
		// Starting from the bar's displayed value lets a retarget during a running transition
		// continue from where the bar is.
		_transitionStart = _favBar.Value;
		_transitionEnd = _visualFav;

		_favLabel.Text = Math.Abs(_visualFav).ToString();

		UpdateProgressBarEndIndicatorPosition();
		UpdateEndIndicatorVisibility();
		UpdateEndIndicatorStarVFX();
		UpdateEndIndicatorStarTexture();
		UpdateEndIndicatorLabelSettings();
	}

	private void UpdateEndIndicatorVisibility() {
		// The indicator hides whenever the bar touches either cap and reappears otherwise.
		if(_favBar.Value >= _favBar.MaxValue || _favBar.Value <= _favBar.MinValue) {
            _endIndicator.Visible = false;
            return;
        }
        if (!_endIndicator.Visible)
            _endIndicator.Visible = true;
    }

	private void UpdateEndIndicatorLabelSettings() {
        if (_visualFav > 0) 
            _favLabel.LabelSettings = _playerIndicatorLabelSettings;
        else if(_visualFav < 0)
            _favLabel.LabelSettings = _opponentIndicatorLabelSettings;
		else
			_favLabel.LabelSettings = _neutralIndicatorLabelSettings;
    }

	private void UpdateEndIndicatorStarTexture() {
        if (_visualFav > 0) 
            _endIndicatorStar.Texture = _starTexturePlayerWin;
        else if(_visualFav < 0)
            _endIndicatorStar.Texture = _starTextureOpponentWin;
		else
			_endIndicatorStar.Texture = _starTexttyreNeutral;

    }

	private void UpdateEndIndicatorStarVFX() {
        _opponentWinningVFX.Visible = _visualFav < 0;
        _playerWinningVFX.Visible = _visualFav > 0;
    }

	private void UpdateProgressBarEndIndicatorPosition() {
		// Subtracting half the indicator's width centers the indicator on the fav position.
		_hiddenProgressBarTarget.Position = FavBarPositionToRelativePosition(_visualFav, _endIndicator.Size.X / 2f);
		_transitionCurve = ProgressBarCurveAnimator.Animate(_endIndicator, _hiddenProgressBarTarget, 1);
	}

	private Vector2 FavBarPositionToRelativePosition(int favCount, float offsetX = 0)
	{
		var progressBarPos = _favBar.Position;
		int total = -_minFav + _maxFav;
		// With caps -10 and 10, a bar width of 400 and favCount 5, the total is 20 and (5+10)/20 =
		// 0.75, so X moves by 300.
		progressBarPos.X += _favBar.Size.X * ((favCount - (_minFav)) / (float)(total));
		progressBarPos.X -= offsetX;
		progressBarPos.Y = _endIndicator.Position.Y;
		return progressBarPos;
	}
	#endregion
}
