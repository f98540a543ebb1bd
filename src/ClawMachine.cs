/*
 * Runs a claw-machine event screen. InitializeEvent parses the reward count and the cost per pull,
 * and RunEvent fills the item slots with unique unlocked rewards that respond to clicks. A click
 * the player can afford charges the cost and starts the StartClaw coroutine, which plays the
 * animations, rolls for a grab, may swap the prize for another shown reward, and then grants it
 * through RewardOverlay or ItemPopUp. The coroutines and the player's input are linked by the
 * shared flags _isClawing, _hasInput and _keep: _Input sets _hasInput on a left click, which
 * speeds up animations and advances the dialog.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class ClawMachine : Control, IEvent, IView
{
    /// <summary>
    /// Animation names handed to AnimationPlayer through PlayAnimation.
    /// </summary>
    private readonly StringName Idle = "ClawMachine_Idle_Animation";
    private readonly StringName LiftEmpty = "ClawMachine_Lift_Empty_Animation";
    private readonly StringName LiftItem = "ClawMachine_Lift_Item_Animation";
    private readonly StringName Start = "ClawMachine_Start_Animation";

    /// <summary>
    /// Slots filled in order by RunEvent, where slot n gets the n-th reward, so there must be at
    /// least as many slots as parameters[0] asks for.
    /// </summary>
    [Export]
    public Godot.Collections.Array<Control> ItemContainers;

    [Export]
    public BaseButton Exit;

    [Export]
    public RichTextLabel PriceText;

    [Export]
    public AnimationPlayer AnimationPlayer;

    /// <summary>
    /// Holds the copy of the grabbed reward drawn on the claw; StartClaw fills it, and each ending
    /// path frees the copy again.
    /// </summary>
    [Export]
    public Control ClawContainer;

	[Export]
	public TextBox TextBox;
    
	[Export]
	public TopBar TopBar;

    [Export]
    public RewardOverlay RewardOverlay;

    /// <summary>
    /// How much it costs for 1 pull
    /// </summary>
    private int _whatIsTheCost = 0;

    /// <summary>
    /// Whether it currently is clawing items
    /// </summary>
    private bool _isClawing = false;

    /// <summary>
    /// Whether there has been input over animations
    /// </summary>
    private bool _hasInput = false;

    /// <summary>
    /// Whether the player wanted to keep the item or not
    /// </summary>
    private bool _keep = false;

    /// <summary>
    /// Which rewards associated with which item to choose from
    /// </summary>
    private List<(Control, RewardPoolRepository.RewardPoolRepositoryEntry)> _rewards;

    /// <summary>
    /// How often the player has tried to pull something up
    /// </summary>
    private int _attempts = 0;

	/// <summary>
	/// Found by unique name in InitializeEvent; its direct TextBox children are hidden while dialog
	/// or the reward overlay is up and shown again afterwards.
	/// </summary>
	private Control TutorialPoint;

    /// <summary>
    /// Raised only from OnExit, when the exit button is pressed.
    /// </summary>
    public event System.Action EventCompleted;

	public override void _Ready()
	{
		RewardOverlay.Visible = false;
	}

    /// <summary>
    /// parameters[0] is the number of rewards to lay out and parameters[1] is the cost of one pull;
    /// RunEvent parses both with int.Parse, so text that isn't a number throws.
    /// </summary>
    public void InitializeEvent(string poolId, string[] parameters)
    {
        _attempts = 0;

		CoroutineRunner.Run(RunEvent(poolId, parameters));
		UpdateButtons();

		TutorialPoint = GetNode("%TutorialBoxDefaultPoint") as Control;

        Exit.Pressed += OnExit;
    }

    private void OnExit()
    {
        TutorialRunner.Running = false;
        EventCompleted?.Invoke();
    }

    /// <summary>
    /// Coins are taken before the animation starts, so the cost is paid even when the grab fails;
    /// _attempts counts every pull and feeds the first-try achievement check.
    /// </summary>
    private void OnBuy(Control control, RewardPoolRepository.RewardPoolRepositoryEntry reward)
    {
        RunInfo.Coins -= _whatIsTheCost;
        _isClawing = true;
        _attempts++;

        UpdateButtons();
        CoroutineRunner.Run(StartClaw(control, reward));
    }

    /// <summary>
    /// Sets the shared flag on any left press anywhere on screen, but not while the pause menu is
    /// open; PlayAnimation, WaitForInput and ShowTextBox consume it.
    /// </summary>
    public override void _Input(InputEvent @event)
	{
        if (@event is InputEventMouseButton mouse && mouse.Pressed && mouse.ButtonIndex == MouseButton.Left)
        {
            if (!PauseMenu.IsPauseMenuOpen)
                _hasInput = true;
        }
	}

	/// <summary>
	/// Clears the flag first so that clicks made earlier can't skip. A click during playback raises
	/// the speed from 1 to 4 once, and later clicks keep it at 4. queueName, if given, is started
	/// without waiting for it to finish.
	/// </summary>
	private System.Collections.IEnumerator PlayAnimation(string name, string queueName = null, bool enableSkips = true)
	{
		AnimationPlayer.SpeedScale = 1.0f;
		AnimationPlayer.Play(name);
		_hasInput = false;

		while (AnimationPlayer.IsPlaying())
		{
			if (enableSkips && _hasInput)
			{
				AnimationPlayer.SpeedScale = 4.0f;
				_hasInput = false;
			}

            yield return null;
		}

        _hasInput = false;
        if (!string.IsNullOrEmpty(queueName))
            AnimationPlayer.Play(queueName);
	}

    /// <summary>
    /// Waits for input. If provided, it'll call the func afterwards.
    /// </summary>
    private System.Collections.IEnumerator WaitForInput(Func<System.Collections.IEnumerator> func)
	{
        _hasInput = false;

        while (!_hasInput)
            yield return null;

		_hasInput = false;
		if (func != null)
            yield return func();
    }

    /// <summary>
    /// Goes through the direct TextBox children only, and waits for each to appear before the next.
    /// </summary>
    private System.Collections.IEnumerator ShowTutorialBoxes()
    {
        var textBoxes = TutorialPoint.GetChildren().Where(c => c is TextBox).Cast<TextBox>();
        foreach (var textBox in textBoxes)
            yield return textBox.Appear();
    }

    private System.Collections.IEnumerator HideTutorialBoxes()
    {
        var textBoxes = TutorialPoint.GetChildren().Where(c => c is TextBox).Cast<TextBox>();
        foreach (var textBox in textBoxes)
            yield return textBox.Disappear();
    }

    private System.Collections.IEnumerator StartClaw(Control control, RewardPoolRepository.RewardPoolRepositoryEntry reward)
    {
        // The grab roll and the swap roll happen only after the start animation has finished.
        yield return PlayAnimation(Start);
        
        // RandiRange(1, 100) is inclusive, so 50 of the 100 outcomes succeed.
        bool succeeded = RunInfo.RNG.RandiRange(1, 100) <= 50;
        if (!succeeded)
        {
            yield return WaitForInput(() => PlayAnimation(LiftEmpty));
            yield return ShowTextBox("CLAWMACHINE_DIALOG_FAILURE");
            _isClawing = false;
            UpdateButtons();
            yield break;
        }
        
        // A swap happens when the roll is above the chance. With several rewards, rolls 61 to 100
        // swap, which is 40%. With a single reward the chance is 100, so it never swaps, because
        // there would be nothing to swap to.
        int chanceToTrigger = _rewards.Count > 1 ? 60 : 100;
        bool rewardWasSwitched = chanceToTrigger < RunInfo.RNG.RandiRange(1, 100);
        if (rewardWasSwitched)
        {
            // Works on a copy so that removing the aimed-for entry leaves _rewards intact; the
            // replacement is then picked evenly from the remaining entries.
            var rewards = new List<(Control, RewardPoolRepository.RewardPoolRepositoryEntry)>(_rewards);
            rewards.Remove(rewards.First(r => r.Item2.RewardTypeId == reward.RewardTypeId && r.Item2.RewardId == reward.RewardId));
            
            int whichOnee = RunInfo.RNG.RandiRange(0, rewards.Count - 1);
            reward = rewards[whichOnee].Item2;
            control = rewards[whichOnee].Item1;
        }

        // The achievement needs both the intended prize and the first pull of this event.
        if (!rewardWasSwitched && _attempts <= 1)
            Achievement.GetTheRewardYouWantClawMachineFirstTry.Progress();

        Control clawItem;
        // The prize is rebuilt in ClawContainer without click handling; clawItem is null when the
        // reward type is neither an item nor a booster pack.
        if (!TrySetRewardObject(reward, ClawContainer, false, out clawItem))
        {
            GD.PrintErr("Failed to set claw reward to container");
        }

        yield return WaitForInput(() =>
        {
            // Hides the slot that holds the prize's control, which may be a swapped one, just
            // before the lift animation starts.
            control.GetParent<Control>().Visible = false;
            return PlayAnimation(LiftItem);
        });

        if (!rewardWasSwitched)
        {
            yield return ShowTextBox("CLAWMACHINE_DIALOG_SUCCESS");
        }
        else
        {
            yield return ShowTextBox("CLAWMACHINE_DIALOG_WRONGITEM");

            // Only a swapped item asks whether to keep it; a swapped booster pack is always
            // granted.
            if (reward.RewardTypeId == RewardTypes.Item)
            {
                yield return CheckToKeepTheItem();
                if (!_keep)
                {
                    clawItem.GetParent<Control>().RemoveChild(clawItem);
                    clawItem.QueueFree();
                    _isClawing = false;
                    UpdateButtons();
                    yield break;
                }
            }
        }

        if (reward.RewardTypeId == RewardTypes.Item)
        {
            // At four or more held items the ItemPopUp decides. Choosing the new item goes on to
            // BuySuccess; declining frees only the claw copy and reopens the machine.
            if (RunInfo.SelectedItemIds.Count >= 4)
            {
                PackedScene packed = GD.Load<PackedScene>("res://Core/ItemPopUp/ItemPopUp.tscn");
                ItemPopUp instance = packed.Instantiate<ItemPopUp>();

                instance.Initialize(reward.RewardId, true);

                instance.EventCompleted += (pickedNew, oldItemId, newItemId) =>
                {
                    if (pickedNew)
                        CoroutineRunner.Run(BuySuccess());
                    else
                    {
                        clawItem.GetParent<Control>().RemoveChild(clawItem);
                        clawItem.QueueFree();

                        _isClawing = false;
                        UpdateButtons();
                    }
                };

                // Subscribed after the choice handler, so the popup is freed once that handler has
                // run.
                instance.EventCompleted += (_, _, _) =>
                {
                    instance.GetParent().RemoveChild(instance);
                    instance.QueueFree();
                };

                AddChild(instance);
            }
            else
                CoroutineRunner.Run(BuySuccess());
        }
        else
            CoroutineRunner.Run(BuySuccess());

        // Grants the reward behind the overlay, then drops the entry matched by control from
        // _rewards, so later swaps can't pick it again, and resets the machine.
        System.Collections.IEnumerator BuySuccess()
        {
            yield return HideTutorialBoxes();
			RewardOverlay.Visible = true;
			yield return RewardOverlay.GainRewards(reward);
			RewardOverlay.Visible = false;
            yield return ShowTutorialBoxes();

			int whichOne = _rewards.FindIndex(r => r.Item1 == control);
			
			_rewards.RemoveAt(whichOne);
			clawItem.GetParent<Control>().RemoveChild(clawItem);
			clawItem.QueueFree();
			_isClawing = false;
			UpdateButtons();
        }
    }

    /// <summary>
    /// Exit stays disabled during a pull so the event can't end halfway through the animations.
    /// </summary>
    private void UpdateButtons()
    {
        PriceText.Text = Utu.Tr("MACHINE_PRICE_LABEL", _whatIsTheCost);
        Exit.Disabled = _isClawing;
    }

    private System.Collections.IEnumerator RunEvent(string poolId, string[] parameters)
	{
        // int.Parse throws on malformed parameters before any slot is filled.
        int amountOfTotalItems = int.Parse(parameters[0]);
        _whatIsTheCost = int.Parse(parameters[1]);

        var pool = GameDb.RewardPoolRepository.GetRewardPool(poolId);
        var rewards = pool.GetUnlocked().ToList();
        
        // Ids of entries already placed, so the same entry isn't shown twice.
        HashSet<string> hashSet = new HashSet<string>();

        _rewards = _rewards != null ? _rewards : new List<(Control, RewardPoolRepository.RewardPoolRepositoryEntry)>();
        _rewards.Clear();
        for (int n = 0; n < amountOfTotalItems; n++)
        {
            RewardPoolRepository.RewardPoolRepositoryEntry reward = GetUniqueReward();
            if (reward == null)
                break;

            var container = ItemContainers[n];
            Control rewardObject;
            // On failure the slot is skipped and the loop moves on to the next reward.
            if (!TrySetRewardObject(reward, container, addInput: true, out rewardObject))
            {
                GD.PrintErr("Failed to set reward object in claw machine");
                continue;
            }

            // Adds a hover scale of 1.05 to the reward; MouseFilter Ignore lets clicks pass
            // through to the reward's own gui_input.
            AddHoverAnimation add = new AddHoverAnimation();
            add.Initialize(rewardObject, rewardObject, new Vector2(1.05f, 1.05f));
            add.MouseFilter = MouseFilterEnum.Ignore;

            rewardObject.AddChild(add);
            _rewards.Add((rewardObject, reward));
        }

		// Queues the three tutorial checkpoints in order, but only until the first one is
		// completed.
		if (!TutorialRunner.HasCompletedCheckpoint("ClawMachine-1"))
		{
			TutorialRunner.Running = true;
			TutorialRunner.Running = true;
			CoroutineRunner.Enqueue(TutorialRunner.TryRun("ClawMachine-1", this));
			CoroutineRunner.Enqueue(TutorialRunner.TryRun("ClawMachine-2", this));
			CoroutineRunner.Enqueue(TutorialRunner.TryRun("ClawMachine-3", this));
		}

        yield break;

        // Draws from a local copy without putting entries back, skipping items already held and
        // Ids already used, and returns null once the copy is empty. With three entries of which
        // one is a held item, at most two slots get filled.
        RewardPoolRepository.RewardPoolRepositoryEntry GetUniqueReward()
        {
            if (!rewards.Any())
                return null;

            RewardPoolRepository.RewardPoolRepositoryEntry element;
            do
            {
                int i = RunInfo.RNG.RandiRange(0, rewards.Count - 1);
                element = rewards[i];
                rewards.RemoveAt(i);
                if (element.RewardTypeId == RewardTypes.Item && RunInfo.SelectedItemIds.Contains(element.RewardId))
                    element = null;
                else if (!hashSet.Add(element.Id))
                {
                    element = null;
                    GD.Print("Failed to get unique (ClawMachine)");
                }
            }
            while (element == null && rewards.Any());

            if (element == null)
                GD.PrintErr($"Failed to get unique reward from reward pool ('{poolId}')");

            return element;
        }
	}

    /// <summary>
    /// Removes the container's first child before adding the new one. Items are shown at scale 1
    /// and booster packs at 0.8; any other reward type gives false and null.
    /// </summary>
    private bool TrySetRewardObject(RewardPoolRepository.RewardPoolRepositoryEntry reward, Control container, bool addInput, out Control result)
    {
        if (container.GetChildCount() > 0)
        {
            container.RemoveChild(container.GetChild(0));
        }

        if (reward.RewardTypeId == RewardTypes.Item)
        {
            Item ui = GameDb.ItemsRepository.CreateItem(reward.RewardId);
            container.Scale = Vector2.One;
            container.AddChild(ui);

            if (addInput)
            {
                // ProxyAction forwards the reward's gui_input to ItemPressed and is added as a
                // child of the reward, so it is freed together with it.
                RewardScreen.ProxyAction action = new RewardScreen.ProxyAction(evt => ItemPressed(evt, ui, reward), ui);
                
                ui.Connect("gui_input", new Callable(action, "Invoke"));
                ui.MouseFilter = MouseFilterEnum.Stop;

                ui.AddChild(action);
            }

            result = ui;
            return true;
        }

        if (reward.RewardTypeId == RewardTypes.BoosterPack)
        {
            BoosterPack ui = GameDb.BoosterPackRepository.CreateBoosterPack(reward.RewardId, false, false);
            container.Scale = Vector2.One * 0.8f;
            container.AddChild(ui);
            
            if (addInput)
			{
                RewardScreen.ProxyAction action = new RewardScreen.ProxyAction(evt => ItemPressed(evt, ui, reward), ui);
                
                ui.Connect("gui_input", new Callable(action, "Invoke"));
                ui.MouseFilter = MouseFilterEnum.Stop;

                ui.AddChild(action);
            }
            result = ui;
            return true;
        }

        result = null;
        return false;
    }

    /// <summary>
    /// Only left presses count. The coin check comes before the clawing check, so a player short of
    /// coins gets the message even while a pull is running.
    /// </summary>
    private void ItemPressed(InputEvent @event, Control control, RewardPoolRepository.RewardPoolRepositoryEntry reward)
    {
        if (@event is not InputEventMouseButton mouse ||
            !mouse.Pressed ||
            mouse.ButtonIndex != MouseButton.Left)
            return;

        if (RunInfo.Coins < _whatIsTheCost)
        {
            MessageCard.Instance.ShowMessage(Utu.Tr("MESSAGECARD_NOTENOUGHCOIN"));
            return;
        }
        
        if (_isClawing)
        {
            GD.PrintErr("Tried to click item but the machine is still clawing!");
            return;
        }

        OnBuy(control, reward);
    }

	private System.Collections.IEnumerator ShowTextBox(string text)
	{
        TextBox.SetDialogueText(text);
        // The next button is hidden so that a click anywhere, caught through WaitForInput, closes
        // the dialog.
        TextBox.SetNextButtonVisibility(false);
        
        yield return HideTutorialBoxes();

		yield return TextBox.Appear();
		yield return WaitForInput(null);
		yield return TextBox.Disappear();

        yield return ShowTutorialBoxes();
	}

    /// <summary>
    /// The Previous button means yes and the Next button means no; each handler sets _keep and
    /// choiceMade, and the loop polls choiceMade once per frame. _keep starts at false.
    /// </summary>
    private System.Collections.IEnumerator CheckToKeepTheItem()
    {
        _keep = false;
        bool choiceMade = false;

        var prev = TextBox.PreviousButton;
        var next = TextBox.NextButton;
        TextBox.SetDialogueText("CLAWMACHINE_DIALOG_SHOULDIKEEPIT");

        prev.Text = Utu.Tr("CLAWMACHINE_DIALOG_SHOULDIKEEPIT_YES");
        next.Text = Utu.Tr("CLAWMACHINE_DIALOG_SHOULDIKEEPIT_NO");
        TextBox.SetNextButtonVisibility(true);
        TextBox.SetPreviousButtonVisibility(true);

        var yesAction = () =>
        {
            TextBox.SetNextButtonVisibility(false);
            TextBox.SetPreviousButtonVisibility(false);

            _keep = true;
            choiceMade = true;
        };
        var noAction = () =>
        {
            TextBox.SetNextButtonVisibility(false);
            TextBox.SetPreviousButtonVisibility(false);

            _keep = false;
            choiceMade = true;
        };
        prev.Pressed += yesAction;
        next.Pressed += noAction;

        yield return TextBox.Appear();
        while (!choiceMade)
            yield return null;

        yield return TextBox.Disappear();
    }
}
