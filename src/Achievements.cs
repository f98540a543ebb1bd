/*
 * Tracks achievements through Steam user stats. Each Achievement.Data pairs an achievement
 * identifier with the stat that advances it, and forwards Progress and IsCompleted to the static
 * Achievements class. Initialize must run before IsCompleted, because it fills a cache of unlock
 * states from Steam and subscribes to progress events that keep that cache current. On each
 * unlock, completed identifiers not yet in RunInfo.CompletedAchievements are merged with those
 * already saved and written to a pending-unlocks file. LoadPendingUnlocks reads that file back and
 * ClearPendingUnlocks empties it. StartScene test settings can stand in for Steam completion and
 * pending lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Godot;
using FileAccess = Godot.FileAccess;
using Steamworks;

public class Achievement
{
    /// <summary>
    /// Name is the key looked up in the unlock cache, and StatName is the Steam stat raised by one
    /// on each Progress call. This class never sets unlock state; the cached state changes only
    /// through Initialize and Steam's progress event.
    /// </summary>
    public class Data
    {
        public Data(string name, string statName)
        {
            Name = name;
            StatName = statName;
        }

        public string Name { get; set; }
        public string StatName { get; set; }

        public void Progress()
        {
            Achievements.AddProgress(StatName);
        }

        public bool IsCompleted()
        {
            return Achievements.IsCompleted(Name);
        }
    }

    /// <summary>
    /// Identifiers must match those the game has on Steam; an unknown one makes IsCompleted log it
    /// as missing and report it incomplete.
    /// </summary>
    public static readonly Data WinWithAnyStarterDeck = new Data("THE_COOLEST_KID", "STAT_THE_COOLEST_KID");
    public static readonly Data WinDuringSuddenShowdown = new Data("THAT_WAS_TOO_CLOSE", "STAT_THAT_WAS_TOO_CLOSE");
    public static readonly Data HaveFeverMultGoToFour = new Data("TIME_TO_GO_WILD", "STAT_TIME_TO_GO_WILD");
    public static readonly Data HaveFeverMultGoFromFourToOneDuringSingleTurn = new Data("TAKE_A_BREATHER", "STAT_TAKE_A_BREATHER");
    public static readonly Data AddTenSnowflakesDuringSingleTurn = new Data("LETS_BUILD_A_SNOWMAN", "STAT_LETS_BUILD_A_SNOWMAN");
    public static readonly Data HaveJackOLanternAndFiveSpiders = new Data("IS_IT_HALLOWEEN_ALREADY", "STAT_IS_IT_HALLOWEEN_ALREADY");
    public static readonly Data WasOnePointAwayFromLosingTurnAround = new Data("JAWS_OF_DEFEAT", "STAT_JAWS_OF_DEFEAT");
    public static readonly Data WinMatchRoundOne = new Data("WHEN_DO_I_GET_TO_PLAY", "STAT_WHEN_DO_I_GET_TO_PLAY");
    public static readonly Data WinBossMatchRoundOne = new Data("YOURE_ALREADY_DEFEATED", "STAT_YOURE_ALREADY_DEFEATED");
    public static readonly Data WinBossWithoutEverLosingFav = new Data("FLAWLESS_VICTORY", "STAT_FLAWLESS_VICTORY");
    public static readonly Data Play20OrMoreCardsInSingleTurn = new Data("TO_INFINITY", "STAT_TO_INFINITY");
    public static readonly Data Gain20OrMoreCandyInSingleTurn = new Data("SWEET_TOOTH", "STAT_SWEET_TOOTH");
    public static readonly Data Steal10orMoreCandyDuringATurn = new Data("SMALL_BITE", "STAT_SMALL_BITE");
    public static readonly Data WinFinalBossWithNoToys = new Data("LOOK_MOM_NO_TOYS", "STAT_LOOK_MOM_NO_TOYS");
    public static readonly Data HaveAtLeast50ShieldTokens = new Data("UNTOUCHABLE", "STAT_UNTOUCHABLE");
    public static readonly Data StealFiveOrMoreCardsDuringAMatch = new Data("YOUR_CARDS_ARE_BETTER", "STAT_YOUR_CARDS_ARE_BETTER");
    public static readonly Data TradeACardWith5OrMoreStickers = new Data("A_DONE_DEAL", "STAT_A_DONE_DEAL");
    public static readonly Data TradeAStickerBookWith20OrMoreStickers = new Data("I_HAS_WARES", "STAT_I_HAS_WARES");
    public static readonly Data Gain50OrMoreStarsFromACard = new Data("STARSTRUCK", "STAT_STARSTRUCK");
    public static readonly Data Gain100OrMoreStarsFromACard = new Data("ALL_STAR", "STAT_ALL_STAR");
    public static readonly Data PlayACardThatCosts10OrMoreCandy = new Data("MY_GREATEST_CREATION", "STAT_MY_GREATEST_CREATION");
    public static readonly Data PlayACardThatCosts0AndHas10Stickers = new Data("THE_BESTEST_CARD", "STAT_THE_BESTEST_CARD");
    public static readonly Data ActivateStickerFourOrMoreTimesWhenYouPlayACard = new Data("AGAIN_AGAIN", "STAT_AGAIN_AGAIN");
    public static readonly Data HaveFourToysAtOnce = new Data("GEARED_UP", "STAT_GEARED_UP");
    public static readonly Data Clear100OrMoreStarsFromOpponentSingleTurn = new Data("SUCH_DEVASTATION", "STAT_SUCH_DEVASTATION");
    public static readonly Data Have5OrMoreCatTokensOnOpponentSide = new Data("CAT_PERSON", "STAT_CAT_PERSON");
    public static readonly Data HaveParrotTokenActivateCookie = new Data("POLLYS_GOT_A_COOKIE", "STAT_POLLYS_GOT_A_COOKIE");
    public static readonly Data HaveCatPreventEliasFromPlayingCat = new Data("ITS_TIME_TO_STOP", "STAT_ITS_TIME_TO_STOP");
    public static readonly Data GetSpecialStickerFirstTryVendingMachine = new Data("I_REALLY_WANT", "STAT_I_REALLY_WANT");
    public static readonly Data DiscoverAllDinosaurEggs = new Data("DINOSAUR_FAN", "STAT_DINOSAUR_FAN");
    public static readonly Data StickStickers1000Times = new Data("STICKY_FINGERS", "STAT_STICKY_FINGERS");
    public static readonly Data RecycleACardWith3OrMoreStickers = new Data("GOODBYE_MY_OLD_FRIEND", "STAT_GOODBYE_MY_OLD_FRIEND");
    public static readonly Data GetTheRewardYouWantClawMachineFirstTry = new Data("YOINK", "STAT_YOINK");
    public static readonly Data DefeatAmit = new Data("DEFEAT_AMIT", "STAT_DEFEAT_AMIT");
    public static readonly Data DefeatMin = new Data("DEFEAT_MIN", "STAT_DEFEAT_MIN");
    public static readonly Data DefeatLaura = new Data("DEFEAT_LAURA", "STAT_DEFEAT_LAURA");
    public static readonly Data DefeatElias = new Data("DEFEAT_ELIAS", "STAT_DEFEAT_ELIAS");
    public static readonly Data DefeatSamantha = new Data("DEFEAT_SAMANTHA", "STAT_DEFEAT_SAMANTHA");
    public static readonly Data DefeatLuna = new Data("DEFEAT_LUNA", "STAT_DEFEAT_LUNA");
    public static readonly Data DefeatDaniel = new Data("DEFEAT_DANIEL", "STAT_DEFEAT_DANIEL");
    public static readonly Data DefeatSofiya = new Data("DEFEAT_SOFIYA", "STAT_DEFEAT_SOFIYA");
    public static readonly Data DefeatNeung = new Data("DEFEAT_NEUNG", "STAT_DEFEAT_NEUNG");
    public static readonly Data DefeatGisele = new Data("DEFEAT_GISELE", "STAT_DEFEAT_GISELE");
    public static readonly Data WinWeek1Easy = new Data("RELAXED_WEEK1_WIN", "STAT_RELAXED_WEEK1_WIN");
    public static readonly Data WinWeek2Easy = new Data("RELAXED_WEEK2_WIN", "STAT_RELAXED_WEEK2_WIN");
    public static readonly Data WinWeek3Easy = new Data("RELAXED_WEEK3_WIN", "STAT_RELAXED_WEEK3_WIN");
    public static readonly Data WinWeek1Normal = new Data("NORMAL_WEEK1_WIN", "STAT_NORMAL_WEEK1_WIN");
    public static readonly Data WinWeek2Normal = new Data("NORMAL_WEEK2_WIN", "STAT_NORMAL_WEEK2_WIN");
    public static readonly Data WinWeek3Normal = new Data("NORMAL_WEEK3_WIN", "STAT_NORMAL_WEEK3_WIN");
    public static readonly Data WinWeek1Hard = new Data("HARD_WEEK1_WIN", "STAT_HARD_WEEK1_WIN");
    public static readonly Data WinWeek2Hard = new Data("HARD_WEEK2_WIN", "STAT_HARD_WEEK2_WIN");
    public static readonly Data WinWeek3Hard = new Data("HARD_WEEK3_WIN", "STAT_HARD_WEEK3_WIN");
    public static readonly Data StarterPackStar = new Data("WIN5_STAR", "STAT_WIN_STAR");
    public static readonly Data StarterPackFish = new Data("WIN5_FISH", "STAT_WIN_FISH");
    public static readonly Data StarterPackVehicle = new Data("WIN5_VEHICLE", "STAT_WIN_VEHICLE");
    public static readonly Data StarterPackFlower = new Data("WIN5_FLOWER", "STAT_WIN_FLOWER");
    public static readonly Data StarterPackDinosaur = new Data("WIN5_DINOSAUR", "STAT_WIN_DINOSAUR");
    public static readonly Data StarterPackBug = new Data("WIN5_BUG", "STAT_WIN_BUG");
    public static readonly Data StarterPackMusic = new Data("WIN5_MUSIC", "STAT_WIN_MUSIC");
    public static readonly Data StarterPackRobot = new Data("WIN5_ROBOT", "STAT_WIN_ROBOT");
    public static readonly Data StarterPackFantasy = new Data("WIN5_FANTASY", "STAT_WIN_FANTASY");
    public static readonly Data StarterPackSports = new Data("WIN5_SPORTS", "STAT_WIN_SPORTS");
    public static readonly Data WinRunStarterPackStar = new Data("LIKE_A_SHINING_STAR", "STAT_LIKE_A_SHINING_STAR");
    public static readonly Data WinRunStarterPackFish = new Data("GONE_FISHING", "STAT_GONE_FISHING");
    public static readonly Data WinRunStarterPackVehicle = new Data("IVE_GOT_THE_NEED_FOR_SPEED", "STAT_IVE_GOT_THE_NEED_FOR_SPEED");
    public static readonly Data WinRunStarterPackFlower = new Data("APRIL_SHOWERS_BROUGHT", "STAT_APRIL_SHOWERS_BROUGHT");
    public static readonly Data WinRunStarterPackDinosaur = new Data("LIFE_FINDS_A_WAY", "STAT_LIFE_FINDS_A_WAY");
    public static readonly Data WinRunStarterPackBug = new Data("IM_A_BEAUTIFUL_BUTTERFLY", "STAT_IM_A_BEAUTIFUL_BUTTERFLY");
    public static readonly Data WinRunStarterPackMusic = new Data("HOW_ABOUT_DRUMS", "STAT_HOW_ABOUT_DRUMS");
    public static readonly Data WinRunStarterPackRobot = new Data("CHOOSE_TO_BE", "STAT_CHOOSE_TO_BE");
    public static readonly Data WinRunStarterPackFantasy = new Data("BRING_US_A_SHRUBBERY", "STAT_BRING_US_A_SHRUBBERY");
    public static readonly Data WinRunStarterPackSports = new Data("A_SLAM_DUNK", "STAT_A_SLAM_DUNK");
    /// <summary>
    /// These three share one stat, so a Progress call on any of them raises the counter used by all
    /// three.
    /// </summary>
    public static readonly Data Win10CardBattles = new Data("WIN_10_CARD_BATTLES", "STAT_WIN_TOTAL");
    public static readonly Data Win100CardBattles = new Data("WIN_100_CARD_BATTLES", "STAT_WIN_TOTAL");
    public static readonly Data Win1000CardBattles = new Data("WIN_1000_CARD_BATTLES", "STAT_WIN_TOTAL");
    /// <summary>
    /// Both run-count entries share one stat in the same way.
    /// </summary>
    public static readonly Data Win10Runs = new Data("WIN_10_RUNS", "STAT_WIN_RUN_TOTAL");
    public static readonly Data Win50Runs = new Data("WIN_50_RUNS", "STAT_WIN_RUN_TOTAL");
    public static readonly Data DefeatAlienAmit = new Data("DEFEAT_AMIT_ALIEN", "STAT_DEFEAT_AMIT_ALIEN");
    public static readonly Data DefeatPastryChefLaura = new Data("DEFEAT_LAURA_PATISSIER", "STAT_DEFEAT_LAURA_PATISSIER");
    public static readonly Data DefeatAstronautAmit = new Data("DEFEAT_AMIT_ASTRONAUT", "STAT_DEFEAT_AMIT_ASTRONAUT");
    public static readonly Data DefeatRaccoonElias = new Data("DEFEAT_ELIAS_RACCOON", "STAT_DEFEAT_ELIAS_RACCOON");
    public static readonly Data DefeatRiku = new Data("DEFEAT_RIKU", "STAT_DEFEAT_RIKU");
    public static readonly Data DefeatAstrid = new Data("DEFEAT_ASTRID", "STAT_DEFEAT_ASTRID");
    public static readonly Data DefeatLeonardo = new Data("DEFEAT_LEONARDO", "STAT_DEFEAT_LEONARDO");

    public static void CheckToProgressVariationVictories()
    {
    }

    /// <summary>
    /// Pack ids do not follow the field order: Starter3 maps to StarterPackBug and Starter10 to
    /// StarterPackDinosaur, for example. Unknown ids log an error and return null, which callers
    /// must handle.
    /// </summary>
    public static Data? GetStarterPackAchievementData(string starterPackId)
    {
        Data? achievementData = starterPackId switch
        {
            "Starter1" => StarterPackStar,
            "Starter2" => StarterPackFish,
            "Starter3" => StarterPackBug,
            "Starter4" => StarterPackMusic,
            "Starter5" => StarterPackVehicle,
            "Starter6" => StarterPackFlower,
            "Starter7" => StarterPackRobot,
            "Starter8" => StarterPackFantasy,
            "Starter9" => StarterPackSports,
            "Starter10" => StarterPackDinosaur,
            _ => null
        };

        if(achievementData is null)
            GD.PrintErr($"Failed to get achievement data for starter pack with id: '{starterPackId}'");

        return achievementData;
    }

    /// <summary>
    /// Uses the same pack-id-to-theme mapping as GetStarterPackAchievementData, so the two switches
    /// have to change together.
    /// </summary>
    public static Data? GetWinARunStarterPackAchievementData(string starterPackId)
    {
        Data? achievementData = starterPackId switch
        {
            "Starter1" => WinRunStarterPackStar,
            "Starter2" => WinRunStarterPackFish,
            "Starter3" => WinRunStarterPackBug,
            "Starter4" => WinRunStarterPackMusic,
            "Starter5" => WinRunStarterPackVehicle,
            "Starter6" => WinRunStarterPackFlower,
            "Starter7" => WinRunStarterPackRobot,
            "Starter8" => WinRunStarterPackFantasy,
            "Starter9" => WinRunStarterPackSports,
            "Starter10" => WinRunStarterPackDinosaur,
            _ => null
        };

        if(achievementData is null)
            GD.PrintErr($"Failed to get achievement data for starter pack with id: '{starterPackId}'");

        return achievementData;
    }
}

public class Achievements
{
    /// <summary>
    /// When false, AddProgress does nothing and IsCompleted treats every id as completed.
    /// GetUnlockedWeek therefore returns 3 unless the test list is active.
    /// </summary>
    public static bool Enabled { get; set; } = true;
    /// <summary>
    /// Maps achievement identifier to unlocked flag; null until Initialize runs.
    /// </summary>
    private static Dictionary<string, bool>? _cachedAchievementStates;
    /// <summary>
    /// Makes Initialize run once, so the Steam event handler is attached only once.
    /// </summary>
    private static bool _initialized;
    private static string SaveFilePath => Path.Combine(StartScene.SaveGameDirectoryPath, "pending-unlocks.save");

    /// <summary>
    /// Raises the stat by one through Steam and returns Steam's result. Disabled achievements or
    /// blank stat names return false without calling Steam. Success does not touch the local cache;
    /// that waits for Steam's OnAchievementProgress event.
    /// </summary>
    public static bool AddProgress(string statName)
    {
        if(!Enabled)
        {
            GD.Print("Achievements are disabled. Could not progress stat: " + statName);
            return false;
        }

        if(string.IsNullOrEmpty(statName) || string.IsNullOrWhiteSpace(statName))
        {
            GD.PushWarning("Could not progress achievement. Stat name was null or empty");
            return false;
        }

        var success = SteamUserStats.AddStat(statName, 1);

        if(success)
        {
            GD.Print("Progressed stat: " + statName);
        }

        return success;
    }

    /// <summary>
    /// A week is reached by finishing the previous one at any difficulty. A week-2 win gives 3 even
    /// without a week-1 win, a week-1 win alone gives 2, and otherwise the result is 1.
    /// </summary>
    public static int GetUnlockedWeek()
    {
        if(Achievement.WinWeek2Easy.IsCompleted() || Achievement.WinWeek2Normal.IsCompleted() || Achievement.WinWeek2Hard.IsCompleted())
        {
            return 3;
        }
        else if(Achievement.WinWeek1Easy.IsCompleted() || Achievement.WinWeek1Normal.IsCompleted() || Achievement.WinWeek1Hard.IsCompleted())
        {
            return 2;
        }

        return 1;
    }

    /// <summary>
    /// Later calls return at once, so the cache is never reloaded from Steam and the handler is not
    /// attached twice. The cache is cleared before filling, and Dictionary.Add throws if Steam
    /// lists an identifier twice.
    /// </summary>
    public static void Initialize()
    {
        if(_initialized)
            return;

        _initialized = true;
        _cachedAchievementStates ??= new Dictionary<string, bool>();
        _cachedAchievementStates.Clear();

        foreach(var achievement in SteamUserStats.Achievements)
        {
            _cachedAchievementStates.Add(achievement.Identifier, achievement.State);
        }

        // The handler writes through the indexer, so identifiers missing from the first snapshot
        // get added. It saves pending unlocks only when the achievement is now unlocked.
        SteamUserStats.OnAchievementProgress += (achievement, _, _) =>
        {
            _cachedAchievementStates[achievement.Identifier] = achievement.State;

            if(achievement.State)
            {
                SavePendingUnlocks();
            }
        };
    }

    /// <summary>
    /// Checks run in order. A non-empty test list, when testing without Steam, decides alone.
    /// Disabled achievements and blank ids count as completed. An id missing from the cache is
    /// logged and counts as incomplete. The cache is dereferenced without a null check, so
    /// Initialize must come first.
    /// </summary>
    public static bool IsCompleted(string id)
    {   
        if(StartScene.Instance.TestAchievementsWithoutSteam && StartScene.Instance.TestCompletedAchievements != null && StartScene.Instance.TestCompletedAchievements.Any())
            return StartScene.Instance.TestCompletedAchievements.Contains(id);

        if(!Enabled)
        {
            return true;
        }

        if(string.IsNullOrEmpty(id) || string.IsNullOrWhiteSpace(id))
        {
            return true;
        }

        if(_cachedAchievementStates!.TryGetValue(id, out bool state) == false)
        {
            GD.PrintErr("Could not find ach with id: '" + id + "'");
            return false;
        }

        return state;
    }

    /// <summary>
    /// Reads state live from Steam, not from the cache, and yields lazily, so each enumeration
    /// queries Steam again.
    /// </summary>
    public static IEnumerable<string> GetCompletedAchievements()
    {
        foreach(var achievement in SteamUserStats.Achievements)
        {
            if(achievement.State)
            {
                yield return achievement.Identifier;
            }
        }
    }

    /// <summary>
    /// Yields completed identifiers that RunInfo.CompletedAchievements does not yet hold.
    /// </summary>
    private static IEnumerable<string> GetNewPendingUnlocks()
    {
        foreach(var identifier in GetCompletedAchievements())
        {
            if(!RunInfo.CompletedAchievements.Contains(identifier))
            {
                yield return identifier;
            }
        }
    }

    public static void SavePendingUnlocks()
    {
        if(!Directory.Exists(StartScene.SaveGameDirectoryPath))
        {
            Directory.CreateDirectory(StartScene.SaveGameDirectoryPath);
        }

        // ToList forces LoadPendingUnlocks to read the old file before it is opened in write mode,
        // which truncates it. The union keeps earlier entries and collapses duplicates. When the
        // test pending list is active, that list is merged instead of the file.
        var json = JsonSerializer.Serialize(GetNewPendingUnlocks().Union(LoadPendingUnlocks()).ToList());

        using var file = FileAccess.Open(SaveFilePath, FileAccess.ModeFlags.Write);
        file.StoreString(json);
    }

    /// <summary>
    /// An active, non-empty test list replaces the file. A file that cannot be read or parsed is
    /// deleted and treated as empty, so a corrupt save loses its pending entries instead of failing
    /// on every load.
    /// </summary>
    public static string[] LoadPendingUnlocks()
    {
        if(StartScene.Instance.TestAchievementsWithoutSteam && StartScene.Instance.TestPendingRewardAchievements != null && StartScene.Instance.TestPendingRewardAchievements.Any())
            return StartScene.Instance.TestPendingRewardAchievements;

        if(!File.Exists(SaveFilePath))
        {
            return Array.Empty<string>();
        }

        try
        {
            using var file = FileAccess.Open(SaveFilePath, FileAccess.ModeFlags.Read);
            return JsonSerializer.Deserialize<string[]>(file.GetAsText())!;
        }
        catch(Exception e)
        {
            File.Delete(SaveFilePath);
            GD.PrintErr(e);
        }
        return Array.Empty<string>();
    }

    /// <summary>
    /// Overwrites the file with an empty JSON array instead of deleting it, and leaves a missing
    /// file missing. Either state loads as no pending unlocks.
    /// </summary>
    public static void ClearPendingUnlocks()
    {
        if(!File.Exists(SaveFilePath))
        {
            return;
        }

        using var file = FileAccess.Open(SaveFilePath, FileAccess.ModeFlags.Write);
        file.StoreString(JsonSerializer.Serialize(Array.Empty<string>()));
    }
}
