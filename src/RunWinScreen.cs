/*
 * Shows the end-of-run screen for both wins and losses, and IsWinScreen picks between them. On
 * _Ready, a win credits achievements by week reached and difficulty. Every run then records
 * completion, stores discovered stickers and pending unlocks, deletes the run save and wires the
 * three buttons. Again and Menu both raise EventCompleted and then hand control to the StartScene
 * found as the root's first child. Again waits for a transition and any unlock screen before
 * starting a new game. ViewDeck overlays a deck screen built from card copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Godot;

public partial class RunWinScreen : Control, IEvent, IView
{
    [Export]
    public Button Again;

    [Export]
    public Button Menu;

    [Export]
    public Button ViewDeck;

    /// <summary>
    /// When false, the achievement block is skipped, but completion, stickers and unlocks are still
    /// saved.
    /// </summary>
    [Export]
    public bool IsWinScreen;

    IEnumerable<string> _unlocks;

    /// <summary>
    /// Raised by both Again and Menu before they move on.
    /// </summary>
    public event Action EventCompleted;

    public override void _Ready()
    {
        if (IsWinScreen)
        {
            // Thresholds add up and harder difficulties also credit easier tiers. Week 3 on Hard
            // credits all nine week achievements, while week 1 on Relaxed credits only
            // WinWeek1Easy.
            if (RunInfo.Week >= 1)
            {
                switch (RunInfo.DifficultyLevel)
                {
                    case DifficultyLevel.Relaxed:
                        Achievement.WinWeek1Easy.Progress();
                        break;

                    case DifficultyLevel.Normal:
                        Achievement.WinWeek1Easy.Progress();
                        Achievement.WinWeek1Normal.Progress();
                        break;

                    case DifficultyLevel.Hard:
                        Achievement.WinWeek1Easy.Progress();
                        Achievement.WinWeek1Normal.Progress();
                        Achievement.WinWeek1Hard.Progress();
                        break;
                }
            }

            if (RunInfo.Week >= 2)
            {
                switch (RunInfo.DifficultyLevel)
                {
                    case DifficultyLevel.Relaxed:
                        Achievement.WinWeek2Easy.Progress();
                        break;

                    case DifficultyLevel.Normal:
                        Achievement.WinWeek2Easy.Progress();
                        Achievement.WinWeek2Normal.Progress();
                        break;

                    case DifficultyLevel.Hard:
                        Achievement.WinWeek2Easy.Progress();
                        Achievement.WinWeek2Normal.Progress();
                        Achievement.WinWeek2Hard.Progress();
                        break;
                }
            }

            if (RunInfo.Week >= 3)
            {
                switch (RunInfo.DifficultyLevel)
                {
                    case DifficultyLevel.Relaxed:
                        Achievement.WinWeek3Easy.Progress();
                        break;

                    case DifficultyLevel.Normal:
                        Achievement.WinWeek3Easy.Progress();
                        Achievement.WinWeek3Normal.Progress();
                        break;

                    case DifficultyLevel.Hard:
                        Achievement.WinWeek3Easy.Progress();
                        Achievement.WinWeek3Normal.Progress();
                        Achievement.WinWeek3Hard.Progress();
                        break;
                }
            }

            Achievement.WinWithAnyStarterDeck.Progress();
            // The null-conditional skips progress when the chosen pack has no matching achievement
            // data.
            Achievement.GetWinARunStarterPackAchievementData(RunInfo.ChosenStarterPackId)?.Progress();
            Achievement.Win50Runs.Progress();
        }

        // The run save is deleted only after completion, stickers and unlocks have been stored.
        CompletionSaveData.CompleteRun(IsWinScreen);
        SaveCollectedStickers();
        Achievements.SavePendingUnlocks();

        GetTree().Root.GetChild<StartScene>(0).DeleteSave(false);

        // Runs as a coroutine because OnAgain yields on the transition and on starting a new game.
        Again.Pressed += () => CoroutineRunner.Run(OnAgain());
        Menu.Pressed += OnMenu;
        ViewDeck.Pressed += OnViewDeck;
    }

    void SaveCollectedStickers()
    {
        // Stickers on the player's cards and in the sticker book are both marked discovered, and
        // the repository is saved once afterwards.
        foreach (var card in RunInfo.PlayerCards)
        {
            foreach (var sticker in card.GetAllStickers())
            {
                GameDb.StickerRepository.SetDiscovered(sticker.StickerId, sticker.StickerEffect);
            }
        }

        foreach (var sticker in RunInfo.StickerBook.GetStickers())
        {
            GameDb.StickerRepository.SetDiscovered(sticker.StickerId, sticker.StickerEffect);
        }

        GameDb.StickerRepository.Save();
    }

    void OnViewDeck()
    {
        var scene = GD.Load<PackedScene>("res://Core/ShareDeckScreen/ShareDeckScreen.tscn");
        var node = scene.Instantiate<ShareDeckScreen>();
        // Select is deferred, so the copies are made when the deck screen enumerates cardData.
        var cardData = RunInfo.PlayerCards.Select(c => CardFactory.CreateCopy(c, isOwnedByPlayer: true));

        var tree = GetTree();
        var root = tree.Root.GetChild<StartScene>(0);
        // The overlay is parented to StartScene and placed in the tree before Initialize runs.
        root.AddChild(node);

        node.Initialize(cardData);

        // Back hides the overlay, detaches it and frees it.
        node.BackButton.Pressed += () =>
        {
            node.Visible = false;
            root.RemoveChild(node);
            node.QueueFree();
        };
    }

    IEnumerator OnAgain()
    {
        var startScene = GetTree().Root.GetChild<StartScene>(0);
        yield return startScene.OpenTransition();

        // Fired only after the transition has finished.
        EventCompleted?.Invoke();
        // If an unlock screen is returned, the new game starts only after it completes. Otherwise
        // it starts at once, and both paths run the same three steps.
        var unlockRewardScreen = startScene.ShowUnlocks();
        if (unlockRewardScreen != null)
        {
            unlockRewardScreen.EventCompleted += () => CoroutineRunner.Run(StartNewGame());

            IEnumerator StartNewGame()
            {
                startScene.DeleteSave(true);
                yield return startScene.OnNewGamePressed();
                startScene.MainMenu.Visible = false;
            }
        }
        else
        {
            startScene.DeleteSave(true);
            yield return startScene.OnNewGamePressed();
            startScene.MainMenu.Visible = false;
        }
    }

    void OnMenu()
    {
        var tree = GetTree();
        var startScene = tree.Root.GetChild<StartScene>(0);

        // Unlike Again, there is no transition, and the unlock screen returned here is ignored.
        EventCompleted?.Invoke();

        startScene.DeleteSave(true);
        startScene.ShowUnlocks();
    }

    /// <summary>
    /// Does nothing and uses none of its arguments.
    /// </summary>
    public void InitializeEvent(string poolId, string[] parameters) { }
}
