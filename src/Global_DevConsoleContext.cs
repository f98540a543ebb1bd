/*
 * Collects developer console commands that change screenshot settings, run state and the schedule
 * of events during play. Most methods write straight into shared singletons such as RunInfo,
 * GameSettings or ScreenshotTool. Commands that change coins or items send a notification from the
 * tree root so nodes listening for it can refresh. InsertNextEvent edits the list of core loop
 * sections so chosen events run right after the active one.
 */
using System;
using System.Linq;
using Godot;
using System.Collections.Generic;
using System.Text.Json;

[ScriptPath("res://Core/DevConsole/Global_DevConsoleContext.cs")]
public partial class Global_DevConsoleContext : DevConsoleContext
{
    public void Screenshot()
    {
        ScreenshotTool.Instance.TakeScreenshot();
    }

    /// <summary>
    /// Applies only the arguments that were given, so passing just a path leaves the name and file
    /// type as they are.
    /// </summary>
    public void ScreenshotSettings(string name = null, string path = null, string type = null)
    {
        if (name != null)
            SetScreenshotName(name);
        
        if (path != null)
            SetScreenshotPath(path);
        
        if (type != null)
            SetScreenshotFileType(type);
    }

    public void ResetAchievements()
    {
        // The true argument resets achievements as well as stats.
        Steamworks.SteamUserStats.ResetAll(true);
    }

    public void ForceOpponent(string opponentId)
    {
        OpponentRepository.ForceOpponent(opponentId);
    }

    public void AddPlayerItem(string itemId)
    {
        // The notification is only sent when Base is a Node; the item is added either way.
        RunInfo.SelectedItemIds.Add(itemId);
        (Base as Node)?.GetTree().Root.PropagateNotification(UtuNotifications.ItemsChanged);
    }

    public void SetScreenshotName(string name)
    {
        ScreenshotTool.Instance.SetName(name);
    }

    public void TestKeyCode()
    {
        GD.Print($"Shieeet: {KeyCodeConverter.GetKeyName(4)}");
    }

    public void SetScreenshotPath(string path)
    {
        ScreenshotTool.Instance.SetPath(path);
    }

    public void SetScreenshotFileType(string type)
    {
        ScreenshotTool.Instance.SetFileType(type);
    }

    public void SetMotivation(int current, int max)
    {
        RunInfo.Motivation = current;
        RunInfo.MaxMotivation = max;
    }
    
    public void SetGameSpeed(float speed)
    {
        GameSettings.Instance.GameSpeed = speed;
    }

    public void AddCoins(int amount)
    {
        RunInfo.Coins += amount;
        (Base as Node)?.GetTree().Root.PropagateNotification(UtuNotifications.CoinsChanged);
    }

    public void PrintCoroutines()
    {
        CoroutineRunner.Print();
    }

    public void SetDay(int day)
    {
        // Sections before the day count as done and the rest as undone, so day 3 completes days 1
        // and 2 and reopens day 3 onward.
        RunInfo.Day = day;
        
        foreach (var state in RunInfo.CoreLoopState.SectionStates.Where(s => s.Day < day))
        {
            state.State = CoreLoopSectionState.EState.CompletedOrWin;
        }

        foreach (var state in RunInfo.CoreLoopState.SectionStates.Where(s => s.Day >= day))
        {
            state.State = CoreLoopSectionState.EState.Incomplete;
        }

        var result = new List<Node>();
        // Walks the whole tree from the root to refresh every TopBar's week display.
        FindByClass(ScreenshotTool.Instance.GetTree().Root, typeof(TopBar), result);
        foreach (var node in result)
        {
            ((TopBar)node).UpdateWeek();
        }
    }

    private void FindByClass(Node node, Type type, List<Node> result)
    {
        // Exact type match, so subclasses of the searched type are not collected.
        if (node.GetType() == type)
            result.Add(node);

        foreach (var child in node.GetChildren())
            FindByClass(child, type, result);
    }

    public void InsertNextEvent(string eventId)
    {
        if (!RunInfo.CoreLoopState.TryGetActiveSectionState(out var activeSectionState))
            return;
        
        // Keeps the schedule from showing after the active section so the inserted event follows
        // directly.
        activeSectionState.DontShowScheduleAfter = true;
        
        var index = RunInfo.CoreLoopState.SectionStates.IndexOf(activeSectionState);
        var eventData = GameDb.EventsRepository.GetEventData(eventId);
        var sectionState = new CoreLoopSectionState
        {
            EventId = eventId,
            AdditionalStateInfoObject = string.Empty,
            HideInCalendarView = true,
            Day = RunInfo.Day,
            State = CoreLoopSectionState.EState.Incomplete
        };
        // Placed directly after the active section: with the active one at index 4, the new event
        // becomes index 5.
        RunInfo.CoreLoopState.SectionStates.Insert(index + 1, sectionState);
        
        // Story events on a boss day and starter pack events return here and stay inserted with no
        // extra state.
        if (eventData.EventTypeId == EventTypes.Story && RunInfo.CoreLoopState.IsBossDay(RunInfo.Day))
        {
            sectionState.HideInCalendarView = true;
            return;
        }

        if (eventData.EventTypeId == EventTypes.ChooseStarterPack)
        {
            sectionState.HideInCalendarView = true;
            return;
        }
            
        if (eventData.EventTypeId == EventTypes.Combat)
        {
            if (!GameDb.CombatPoolRepository.GetCombatPool(eventData.PoolId).TryGetRandom(null, null, out var repositoryEntry))
                throw new Exception("Failed to get combatEntry");
            
            // The chosen combat entry is stored as JSON in the section so the combat can read it
            // later.
            sectionState.AdditionalStateInfoObject = JsonSerializer.Serialize(repositoryEntry);
                
            var rewardState = new CoreLoopSectionState
            {
                EventId = "_CombatReward",
                AdditionalStateInfoObject = string.Empty,
                HideInCalendarView = true,
                State = CoreLoopSectionState.EState.Incomplete,
                Day = RunInfo.Day,
            };
                
            // The reward goes right after the combat, at index 6 in the example above.
            RunInfo.CoreLoopState.SectionStates.Insert(index + 2, rewardState);
        }
    }
}
