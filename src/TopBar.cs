/*
 * A Godot control that shows the run's coins, motivation, week, daily events and items, and opens
 * the deck and sticker-book views as children of the scene root. It fills its displays from
 * RunInfo in _Ready, then refreshes each one when the matching notification arrives. It also keeps
 * a static Instance and a static BlockStickerInput flag. That flag is set when it opens a deck or
 * sticker-book view and cleared when that view is pressed or the bar leaves the tree. The
 * Animate*Gained coroutines move a control next to a target, fly it in along the exported curves,
 * and play a matching bar animation at the same time.
 */
using System;
using System.Collections;
using Godot;

[Tool]
public partial class TopBar : Control
{
	[Export]
	private AnimationPlayer _animationPlayer;
	[Export]
	private Button _settingsButton;
	[Export]
	private Button _deckButton;
	[Export]
	private Button _stickerbookButton;
	[Export]
	private Button _itemsButton;
	[Export]
	private Label _motivationText;
	[Export]
	private Control _eventContainer;
	[Export]
	private Control _daysContainer;
	[Export]
	private Label _weekText;
	[Export]
	private Label _coinsText;
	[Export]
	private Control _coinsIcon;
	[Export]
	private Curve _positionXCurve;
	[Export]
	private Curve _positionYCurve;
	[Export]
	private Curve _scaleXCurve;
	[Export]
	private Curve _scaleYCurve;
	[Export]
	private Curve _rotationCurve;
	[Export]
	private Control _itemsContainer;
	[Export]
	private AnimationPlayer _itemsContainerAnimationPlayer;
	/// <summary>
	/// Length in seconds of the fly-in that Animate runs.
	/// </summary>
	[Export]
	private float  IntoTopBarAnimationDuration = 0.5f;
	/// <summary>
	/// Seconds that AnimateIcon waits before it starts the bar animation.
	/// </summary>
	[Export]
	private float  TopBarIconAnimationDelay    = 0.5f;
	private float  _hoverScale                 = 1.1f;
	private float  _hoverRotationOffset        = -10;
	/// <summary>
	/// Last coin value shown, kept so UpdateCoins can tell that the coins went down.
	/// </summary>
	private int    _coinCount                  = 0;
	private int    _motivationCount            = 0;
	private StickerBookView _openStickerBookView = null;
	private DeckView _openDeckView = null;
	/// <summary>
	/// When set, the sticker-book button runs this action instead of opening the sticker-book view.
	/// </summary>
	private Action _stickerBookButtonOverride = null;
	private bool _itemsVisible = false;
	public static bool BlockStickerInput { get; set; }
	public static TopBar Instance { get; private set; }

	public TopBar()
	{
		Instance = this;
	}
	public override void _Ready()
	{
		// Under [Tool] this script also runs in the editor, so returning here keeps the editor
		// from reading run state, playing animations or wiring handlers.
		if (Engine.IsEditorHint())
			return;
		Instance = this;
		// The items grid starts shown and idling, so the first press of the items button hides it.
		_itemsVisible = true;
		_itemsContainerAnimationPlayer.Play("ItemGridContainer_Idle_Animation");
		BlockStickerInput = false;
		UpdateCoins();
		UpdateMotivation();
		UpdateEvents();
		UpdateWeek();
		UpdateItems();
		_settingsButton.Pressed += OnSettingsPressed;
		_deckButton.Pressed += OnDeckButtonPressed;
		_stickerbookButton.Pressed += OnStickerButtonPressed;
		_itemsButton.Pressed += OnItemsButtonPressed;
	}

	/// <summary>
	/// Seeking to the end of the disappear animation applies its last frame at once, and the
	/// disabled button stops OnItemsButtonPressed from showing the grid again.
	/// </summary>
	public void DisableItemsButton()
	{
		_itemsButton.Disabled  = true;
		_itemsContainerAnimationPlayer.Play("ItemGridContainer_Disappear_Animation");
		_itemsContainerAnimationPlayer.Seek(_itemsContainerAnimationPlayer.CurrentAnimationLength);
	}

	private void OnItemsButtonPressed()
	{
		_itemsVisible = !_itemsVisible;
		if (_itemsVisible)
		{
			// Queue starts the idle loop only after the appear animation has finished.
			_itemsContainerAnimationPlayer.Play("ItemGridContainer_Appear_Animation");
			_itemsContainerAnimationPlayer.Queue("ItemGridContainer_Idle_Animation");
		}
		else 
		{
			_itemsContainerAnimationPlayer.Play("ItemGridContainer_Disappear_Animation");
		}
	}

	private void UpdateItems()
	{
		// Going backwards keeps the indices of unvisited children valid after a removal; only Item
		// children are removed and other children stay.
		for (var i = _itemsContainer.GetChildCount() - 1; i >= 0; i--)
		{
			var child = _itemsContainer.GetChild(i);
			if (child is Item)
				_itemsContainer.RemoveChild(child);
		}
		foreach (var item in RunInfo.SelectedItemIds)
			_itemsContainer.AddChild(GameDb.ItemsRepository.CreateIcon(item));
	}

	public override void _Process(double delta)
	{
		if (Engine.IsEditorHint())
			return;
		UpdateHoverEffect(_settingsButton, (float)delta);
		UpdateHoverEffect(_deckButton, (float)delta);
		UpdateHoverEffect(_stickerbookButton, (float)delta);
	}
	public void OverrideStickerBookButton(Action action) => _stickerBookButtonOverride = action;

	public void HideEvents() => _eventContainer.GetParent<Control>().Visible = false;
	public void ShowEvents() => _eventContainer.GetParent<Control>().Visible = true;
	public void HideWeek()   => _daysContainer.GetParent<Control>().Visible  = false;
	public void ShowWeek()   => _daysContainer.GetParent<Control>().Visible  = true;

	private void UpdateHoverEffect(BaseButton c, float delta)
	{
		var targetScale = c.IsHovered() ? Vector2.One * _hoverScale : Vector2.One;
		var targetAngle = c.IsHovered() ? Mathf.DegToRad(_hoverRotationOffset) : 0f;
		// Frame-rate independent smoothing: at 60 fps delta is about 0.0167, so t = 1 - e^-0.333 ≈
		// 0.28, and each frame closes about 28% of the gap to the hover target.
		var t           = Mathf.Clamp(1f - Mathf.Exp(-20f * delta), 0f, 1f);
		c.Scale    = c.Scale.Lerp(targetScale, t);
		c.Rotation = Mathf.LerpAngle(c.Rotation, targetAngle, t);
	}

	public override void _Notification(int what)
	{
		if (Engine.IsEditorHint())
			return;
		// Each notification id is checked on its own, and every notification still reaches the
		// base class.
		if (what == UtuNotifications.CoinsChanged)
			UpdateCoins();
		if (what == UtuNotifications.ItemsChanged)
			UpdateItems();
		if (what == UtuNotifications.MotivationChanged)
			UpdateMotivation();
		if (what == UtuNotifications.DayScheduleChanged)
			UpdateEvents();
		base._Notification(what);
	}

	private void UpdateCoins()
	{
		_coinsText.Text = RunInfo.Coins.ToString();
		// Only a drop in coins queues the removal animation, after whatever is playing; a gain
		// just updates the text.
		if (RunInfo.Coins < _coinCount)
			_animationPlayer.Queue("TopBar_RemoveCoins_Animation");
		_coinCount = RunInfo.Coins;
	}

	public void UpdateMotivation()
	{
		_motivationText.Text = RunInfo.Motivation.ToString();
		_motivationText.GetParent<Control>().TooltipText = Utu.Tr("MOTIVATION_TOOLTIP");
		_motivationCount = RunInfo.Motivation;
	}

	public void UpdateEvents()
	{
		// Removing before QueueFree takes the old markers out of the container's layout now
		// instead of at the end of the frame.
		foreach (var child in _eventContainer.GetChildren())
		{
			_eventContainer.RemoveChild(child);
			child.QueueFree();
		}
		var schedule    = RunInfo.CoreLoopState.GetScheduleOfTheDay(RunInfo.Day);
		// The result is ignored; currentSection is only used to mark the matching schedule item as
		// Present.
		RunInfo.CoreLoopState.TryGetActiveSectionState(out var currentSection);
		var eventScene  = GD.Load<PackedScene>("res://Core/TopBar/Event.tscn");
		foreach (var item in schedule)
		{
			if (item.HideInCalendarView)
				continue;

			// Every shown item gets one marker, except an unfinished schedule selection, which
			// gets one per section of its longer option; options of 2 and 3 sections give 3
			// markers.
			var numberOfEventSlots = 1;
			if (item.EventId == EventTypes.ScheduleSelection)
			{
				if (item.State == CoreLoopSectionState.EState.CompletedOrWin)
					continue;
				var info = System.Text.Json.JsonSerializer.Deserialize<ScheduleSelection.AdditionalData>(item.AdditionalStateInfoObject);
				numberOfEventSlots = Mathf.Max(info.Selection1SectionStates.Length, info.Selection2SectionStates.Length);
			}
			for (var i = 0; i < numberOfEventSlots; i++)
			{
				// Any item that is no longer Incomplete is Past, even when it is the active
				// section.
				var state = item == currentSection ? Event.EState.Present : Event.EState.Upcoming;
				if (item.State != CoreLoopSectionState.EState.Incomplete)
					state = Event.EState.Past;

				// Each marker gets its own random tilt between -10 and 10 degrees, picked again on
				// every refresh.
				var rotation = GD.RandRange(-10.0, 10.0);
				var instance = eventScene.Instantiate<Event>();
				instance.Initialize(item, state, Mathf.DegToRad((float)rotation));
				_eventContainer.AddChild(instance);
			}
		}
	}
	public void UpdateWeek()
	{
		foreach (var child in _daysContainer.GetChildren())
		{
			_daysContainer.RemoveChild(child);
			child.QueueFree();
		}
		_weekText.Text = Utu.Tr("TOPBAR_WEEK", RunInfo.Week);
		// The position of today in its week, 0 to 6: on day 10, (10 - 1) % 7 = 2, so slots 0..6
		// stand for days 8..14 and slot 2 is Today.
		var dayIndex   = (RunInfo.Day - 1) % 7;
		var dayScene   = GD.Load<PackedScene>("res://Core/TopBar/Day.tscn");
		for (int i = 0; i < 7; i++)
		{
			var instance = dayScene.Instantiate<Day>();
			var state    = Day.EState.Upcoming;
			// A boss day shows as Boss even if it is past or today.
			if (RunInfo.CoreLoopState.IsBossDay(RunInfo.Day + i - dayIndex))
				state = Day.EState.Boss;
			else if (i < dayIndex)
				state = Day.EState.Past;
			else if (i == dayIndex)
				state = Day.EState.Today;
			instance.Initialize(state);
			_daysContainer.AddChild(instance);
		}
	}
	public override void _ExitTree()
	{
		// The views hang under the root, not under the bar, so they are removed and freed here,
		// and the flag is reset.
		if (_openStickerBookView != null)
		{
			GetTree().Root.RemoveChild(_openStickerBookView);
			_openStickerBookView.QueueFree();
			_openStickerBookView = null;
		}
		if (_openDeckView != null)
		{
			GetTree().Root.RemoveChild(_openDeckView);
			_openDeckView.QueueFree();
			_openDeckView = null;
		}
		BlockStickerInput = false;
		// Instance is cleared only if it still points at this bar, so a newer bar that set it is
		// left alone.
		if (Instance == this)
			Instance = null;
	}
	private void OnStickerButtonPressed()
	{
		// The override path opens nothing and leaves BlockStickerInput unchanged.
		if (_stickerBookButtonOverride != null)
		{
			_stickerBookButtonOverride?.Invoke();
			return;
		}
		var stickerBookScene   = GD.Load<PackedScene>("res://Core/StickerBookView/StickerBookView.tscn");
		_openStickerBookView   = stickerBookScene.Instantiate<StickerBookView>();
		_openStickerBookView.Pressed += () =>
		{
			GetTree().Root.RemoveChild(_openStickerBookView);
			_openStickerBookView.QueueFree();
			_openStickerBookView = null;
			BlockStickerInput = false;
		};
		_openStickerBookView.Initialize();
		GetTree().Root.AddChild(_openStickerBookView);
		BlockStickerInput = true;
	}
	private void OnDeckButtonPressed()
	{
		var deckViewScene   = GD.Load<PackedScene>("res://Core/DeckView/DeckView.tscn");
		_openDeckView = deckViewScene.Instantiate<DeckView>();
		_openDeckView.Pressed += () =>
		{
			// The view is removed and freed only while it still sits directly under the root; the
			// flag is cleared whenever the bar has a tree.
			var root = GetTree()?.Root;
			if (root == null) return;
			var parent = _openDeckView?.GetParent();
			if (parent != null && parent == root)
			{
				root.RemoveChild(_openDeckView);
				_openDeckView.QueueFree();
				_openDeckView = null;
			}
			BlockStickerInput = false;
		};
		_openDeckView.Initialize(RunInfo.PlayerCards);
		GetTree().Root.AddChild(_openDeckView);
		BlockStickerInput = true;
	}
	/// <summary>
	/// The root's first child is cast to StartScene, so any other first child throws
	/// InvalidCastException.
	/// </summary>
	private void OnSettingsPressed()
	{
		 ((StartScene)GetTree().Root.GetChild(0)).TogglePauseMenu();
	}
	/// <summary>
	/// Callers may prepare a control ahead of time; Animate calls PrepareAnimate again, which then
	/// returns early.
	/// </summary>
	public void PrepareAnimateSticker(Control c) => PrepareAnimate(c, _stickerbookButton);
	public void PrepareAnimateCoins(Control c)   => PrepareAnimate(c, _coinsIcon);
	private void PrepareAnimate(Control c, Control to)
	{
		var parent = (Control)to.GetParent();
		// A control that already sits in the target's parent was prepared before, so a second call
		// is a no-op; running it again would divide the scale by the parent's scale twice.
		if (c.GetParent() == parent)
			return;
		// The global scale is captured before reparenting so the control keeps its on-screen size.
		// For example, a card at global scale 0.8 moved under a parent at global scale 0.5 gets a
		// local scale of 1.6.
		var s = c.GetGlobalScale();
		// Taking the target's anchors makes c's Position use the same reference as the target's,
		// which Animate relies on when it heads for to.Position.
		c.AnchorsPreset  = to.AnchorsPreset;
		c.AnchorTop      = to.AnchorTop;
		c.AnchorBottom   = to.AnchorBottom;
		c.AnchorLeft     = to.AnchorLeft;
		c.AnchorRight    = to.AnchorRight;
		c.Reparent(parent);
		c.PivotOffset    = Vector2.Zero;
		var t            = parent.GetGlobalScale();
		c.Scale          = s / t;
	}
	public IEnumerator AnimateStickerGained(Control c, bool disposeAfter = true)
	{
		// WaitAll runs the fly-in and the bar animation together and resumes once both have
		// finished.
		yield return CoroutineRunner.WaitAll(Animate(c, _stickerbookButton, disposeAfter), AnimateIcon("TopBar_AddInStickerBook_Animation"));
	}
	public IEnumerator AnimateItemGained(Control c, bool disposeAfter = true)
	{
		yield return CoroutineRunner.WaitAll(Animate(c, _itemsButton, disposeAfter), AnimateIcon("TopBar_AddInItems_Animation"));
	}
	public IEnumerator AnimateCardGained(Control c, bool disposeAfter = true)
	{
		yield return CoroutineRunner.WaitAll(Animate(c, _deckButton, disposeAfter), AnimateIcon("TopBar_AddInDeck_Animation"));
	}
	public IEnumerator AnimateMotivationGained(Control c, bool disposeAfter = true)
	{
		yield return CoroutineRunner.WaitAll(Animate(c, _motivationText, disposeAfter), AnimateIcon("TopBar_AddInMotivation_Animation"));
	}
	public IEnumerator AnimateCoinsGained(Control c, bool disposeAfter = true)
	{
		yield return CoroutineRunner.WaitAll(Animate(c, _coinsIcon, disposeAfter), AnimateIcon("TopBar_AddInCoins_Animation"));
	}
	private IEnumerator AnimateIcon(string animationName)
	{
		yield return new WaitForSeconds(TopBarIconAnimationDelay);
		_animationPlayer.Play(animationName);
		// The wait also ends if another animation takes over the shared player, so an interrupted
		// animation does not stall the coroutine.
		while (_animationPlayer.IsPlaying() && _animationPlayer.CurrentAnimation == animationName)
			yield return null;
	}
	private IEnumerator Animate(Control c, Control to, bool disposeAfter)
	{
		float durationSeconds = IntoTopBarAnimationDuration;
		PrepareAnimate(c, to);
		var    secondsPassed     = 0f;
		Vector2 startPosition    = c.Position;
		float   startRotation    = c.Rotation;
		Vector2 startScale       = c.Scale;
		float   endRotation      = to.Rotation;
		Vector2 endPosition      = to.Position;
		// The control shrinks to nothing as it reaches the target.
		Vector2 endScale         = Vector2.Zero;
		// AngleDifference picks the shorter way round: from 350° to 10° it turns +20°, not -340°.
		float   rotationTranslation = Mathf.AngleDifference(startRotation, endRotation);
		Vector2 translation      = endPosition - startPosition;
		Vector2 scaleTranslation = endScale    - startScale;
		// A centered pivot makes the control spin and shrink about its middle instead of its
		// top-left corner.
		c.PivotOffset            = c.Size * 0.5f;
		while (secondsPassed < durationSeconds)
		{
			secondsPassed += (float)GetProcessDeltaTime();
			// Progress is clamped to 1 when the last frame overshoots the duration.
			float   progress           = Mathf.Min(1, secondsPassed / durationSeconds);
			// Each axis has its own curve, so the path can arc: at a point where the X curve gives
			// 0.5 and the Y curve gives 0.8, the control is halfway across and 80% of the way
			// down.
			c.Position                 = startPosition + new Vector2(_positionXCurve.SampleBaked(progress), _positionYCurve.SampleBaked(progress)) * translation;
			c.Rotation                 = startRotation + _rotationCurve.SampleBaked(progress) * rotationTranslation;
			c.Scale                    = startScale    + new Vector2(_scaleXCurve.SampleBaked(progress), _scaleYCurve .SampleBaked(progress)) * scaleTranslation;
			yield return null;
		}
		// The end values are set exactly, whatever the curves return at 1.
		c.Position = endPosition;
		c.Rotation = endRotation;
		c.Scale    = endScale;
		// With disposeAfter false the control stays under the target's parent at zero scale, for
		// the caller to handle.
		if (disposeAfter)
		{
			c.GetParent().RemoveChild(c);
			c.QueueFree();
		}
	}
}
