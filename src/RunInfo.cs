/*
 * Holds the state of one run in static members shared across the game: coins, motivation, day,
 * hand size, the player's cards, chosen items and completed achievements, along with the
 * CoreLoopState that tracks each schedule section. Initialize first calls Reset, then fills the
 * achievement list, reseeds RNG, computes the starter unlock share and optionally initializes the
 * loop. It creates a fresh RunInfoStats.Data last, so coin gains and spends are only tallied after
 * that point. RunInfoStats reads the same cards, item ids and section states to build end-of-run
 * breakdowns and favorites. UtuNotifications defines integer ids for UI change notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Godot;

public static class RunInfo
{
    public static int MaxHandSize { get; set; } = 5;
    private static int _coins;

    /// <summary>
    /// Is the player on the last day of the run?
    /// </summary>
    public static bool IsLastDay => CoreLoopState.SectionStates.Max(s => s.Day) == Day;
    
    /// <summary>
    /// Passes the current Day to CoreLoopState, so it needs the CoreLoopState that Reset creates.
    /// </summary>
    public static bool IsBossDay => CoreLoopState.IsBossDay(Day);

    /// <summary>
    /// Starts empty, and Reset leaves it untouched, so a value set in one run stays for the next.
    /// </summary>
    public static string ChosenStarterPackId = string.Empty;

    /// <summary>
    /// Raised after every Coins assignment, including ones that leave the value unchanged.
    /// </summary>
    public static event Action CoinsChanged;

    /// <summary>
    /// Day / 7f is floored and then 1 is added, so days 0 to 6 give week 1 and day 7 gives week 2.
    /// </summary>
    public static int Week => Mathf.FloorToInt(Day / 7f) + 1;
    
    /// <summary>
    /// Replaced by a fresh instance on each Reset; the private setter keeps other code from
    /// swapping it.
    /// </summary>
    public static CoreLoopState CoreLoopState { get; private set; }

    public static int Coins
    {
        get => _coins;
        set
        {
            // Tallies only while RunInfoStats.Data exists. Example: going from 10 to 15 adds 5 to
            // CoinsGained, going from 15 to 12 adds 3 to CoinsSpent, and assigning an equal value
            // adds 0 to CoinsSpent.
            if (RunInfoStats.Data != null)
            {
                if(value > _coins)
                    RunInfoStats.Data.CoinsGained += value - _coins;
                else
                    RunInfoStats.Data.CoinsSpent += _coins - value;
            }
            
            _coins = value;
            CoinsChanged?.Invoke();
        } 
    }

    /// <summary>
    /// A plain counter kept apart from Coins: changes here raise no event and are not tallied in
    /// the stats.
    /// </summary>
    public static int TreasureCoins { get; set; }
    private static int _motivation = 1;
    public static event Action MotivationChanged;
    /// <summary>
    /// Set directly; Week, IsLastDay and IsBossDay all derive from it.
    /// </summary>
    public static int Day { get; set; }
    /// <summary>
    /// The Motivation setter does not enforce this cap and stores any value as given.
    /// </summary>
    public static int MaxMotivation { get; set; } = 1;

    public static int Motivation
    {
        get => _motivation;
        set
        {
            _motivation = value;
            MotivationChanged?.Invoke();
        }
    }

    /// <summary>
    /// One shared generator; Initialize reseeds it with Randomize for each run.
    /// </summary>
    public static RandomNumberGenerator RNG = new();

    /// <summary>
    /// Reset detaches and frees each card node before clearing this list, so cards must not be used
    /// after a reset.
    /// </summary>
    public static List<Card> PlayerCards { get; set; }
    public static List<string> SelectedItemIds { get; set; }

    /// <summary>
    /// A run ends either when the loop reports completion or when motivation falls to zero or
    /// below.
    /// </summary>
    public static bool IsRunCompleted()
    {
        return CoreLoopState.IsRunCompleted() || Motivation <= 0;
    }
    
    public static List<string> CompletedAchievements { get; set; }

    public static float StarterUnlockPercentage { get; set; }

    public static StickerBook StickerBook { get; set; }
    public static DifficultyLevel DifficultyLevel { get; set; }

    /// <summary>
    /// Scales the sticker reward weight by difficulty and by StarterUnlockPercentage. Example:
    /// Relaxed at 0.5 gives 5 + 2.5 = 7.5, Normal at 0.5 gives 3.75, and Hard at 1.0 gives 2.0. Any
    /// other DifficultyLevel value throws ArgumentOutOfRangeException.
    /// </summary>
    public static float GetStickerRewardWeightMultiplier()
    {
        return DifficultyLevel switch
        {
            DifficultyLevel.Relaxed => 5f + 5f * StarterUnlockPercentage,
            DifficultyLevel.Normal => 2.5f + 2.5f * StarterUnlockPercentage,
            DifficultyLevel.Hard => 1.5f + 0.5f * StarterUnlockPercentage,
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// Returns the share of starter packs that are unlocked, with two packs removed from both
    /// counts as the comment below explains. Example: 6 packs with 4 unlocked gives (4 - 2) / (6 -
    /// 2) = 0.5.
    /// </summary>
    public static float CalculateStarterUnlockPercentage()
    {
        int c = 0;
        int ct = 0;
        foreach (StarterPackData starterPack in GameDb.StarterPackRepository.GetAllStarterPacks())
        {
            ct++;
            if(starterPack.IsUnlocked())
                c++;
        }

        c -= 2; //in the beginning we're forced to pick the starter and smuggglers pack, so we need to account for this in the calc
        ct -= 2;
        
        return (float)c / ct;
    }

    /// <summary>
    /// Counts every category of every sticker on every player card and returns up to two categories
    /// with the highest counts, most frequent first. Example: counts A=3, B=1 give [A, B]. Ties
    /// keep the dictionary's enumeration order.
    /// </summary>
    public static string[] GetPlayerFavoriteStickerCategories()
    {
        // With no cards the result is empty; cards that have no stickers reach the take check
        // below and also give an empty array.
        if (PlayerCards.Count <= 0) return Array.Empty<string>();
        
        Dictionary<string, int> categories = new();

        foreach (Card card in PlayerCards)
        {
            foreach (Sticker sticker in card.GetAllStickers())
            {
                // A sticker with several categories adds one to each of them.
                StickerRepository.StickerData stickerData = GameDb.StickerRepository.GetSticker(sticker.StickerId);
                foreach (string category in stickerData.Categories)
                {
                    categories.TryAdd(category, 0);
                    categories[category] += 1;
                }
            }
        }

        int take = Mathf.Min(categories.Count, 2);
        if(take <= 0) return Array.Empty<string>();
        
        return categories.OrderByDescending(kvp => kvp.Value).Select(kvp => kvp.Key).Take(take).ToArray();
    }

    /// <summary>
    /// Passing false for initializeLoop skips CoreLoopState.Initialize and leaves the loop exactly
    /// as Reset created it.
    /// </summary>
    public static void Initialize(bool initializeLoop = true)
    {
        // Runs first so that the achievement list is empty before it is filled and Data is null.
        Reset();
        
        // The StartScene test list is used only when testing without Steam is enabled and the list
        // has entries; otherwise the real completed achievements are used.
        if (StartScene.Instance.TestAchievementsWithoutSteam && StartScene.Instance.TestCompletedAchievements != null && StartScene.Instance.TestCompletedAchievements.Any())
        {
            CompletedAchievements.AddRange(StartScene.Instance.TestCompletedAchievements);
        }
        else
        {
            CompletedAchievements.AddRange(Achievements.GetCompletedAchievements().Except(Achievements.LoadPendingUnlocks())); //pretend pending unlocks are not yet achieved, so the deal is still needed
        }

        // Every Initialize sets the difficulty to Hard.
        DifficultyLevel = DifficultyLevel.Hard;
        
        RNG.Randomize();
        // Computed once per run; GetStickerRewardWeightMultiplier reads the stored value.
        StarterUnlockPercentage = CalculateStarterUnlockPercentage();
        
        if(initializeLoop) CoreLoopState.Initialize();

        // Created last, so any Coins changes made by the steps above are not tallied.
        RunInfoStats.Initialize();
    }

    /// <summary>
    /// Finds the card by UniqueId and the sticker by id and effect. If either is missing, the miss
    /// is logged with GD.PrintErr and then thrown as an Exception, so callers must pass ids that
    /// exist.
    /// </summary>
    public static void RemoveStickerFromPlayerCard(string cardId, string stickerId, Sticker.Effect stickerEffect)
    {
        Card card = PlayerCards.FirstOrDefault(c => c.UniqueId == cardId);
        if (card == null)
        {
            GD.PrintErr($"Failed to find card with id: {cardId}");
            throw new Exception($"Failed to find card with id: {cardId}");
        }

        if (!card.TryFindSticker(stickerId, stickerEffect, out var sticker))
        {
            GD.PrintErr($"Failed to find sticker: {stickerId} ({stickerEffect})");
            throw new Exception($"Failed to find sticker: {stickerId} ({stickerEffect})");
        }
            
        card.RemoveSticker(sticker);
    }

    /// <summary>
    /// Returns every static member to its starting value. The lists are kept and cleared rather
    /// than replaced, so references held elsewhere see them emptied.
    /// </summary>
    public static void Reset()
    {
        // This must come before Coins = 0; otherwise the setter would count the old balance as
        // coins spent.
        RunInfoStats.Data = null;
        Day = 0;
        Coins = 0;
        TreasureCoins = 0;
        Motivation = 1;
        MaxMotivation = 1;
        MaxHandSize = 5;
        CoreLoopState = new CoreLoopState();

        if(SelectedItemIds == null)
            SelectedItemIds = new List<string>();
        
        SelectedItemIds.Clear();
        
        if(CompletedAchievements == null)
            CompletedAchievements = new List<string>();
        
        CompletedAchievements.Clear();

        if (PlayerCards == null)
            PlayerCards = new List<Card>();

        // Each card is removed from its parent node and queued for freeing before the list is
        // cleared; the null-conditional calls skip null entries.
        foreach (Card card in PlayerCards)
        {
            card?.GetParent()?.RemoveChild(card);
            card?.QueueFree();
        }
        PlayerCards.Clear();
        // The StickerBook is not created here; it is cleared only when one has been assigned.
        StickerBook?.ClearAllStickers();
    }
}

/// <summary>
/// Integer ids for UI change notifications, each distinct and in the range 60001 to 60009.
/// </summary>
public static class UtuNotifications
{
    //UI
    public const int CoinsChanged = 60001;
    /// <summary>
    /// MotivationChanged has its own value, so receivers that switch on the value can tell it
    /// apart from CoinsChanged.
    /// </summary>
    public const int MotivationChanged = 60009;
    public const int DayScheduleChanged = 60002;
    public const int FontSizeChanged = 60003;
    public const int LocalizationChanged = 60004;
    public static int EnteringMainMenu = 60005;
    public static int ItemsChanged = 60006;
    public static int GameSpeedChanged = 60007;
    public static int PauseCardsChanged = 60008;
}

/// <summary>
/// Per-run statistics: Data holds counters fed during play, and the static methods compute
/// summaries on demand from RunInfo's cards, items and section states.
/// </summary>
public static class RunInfoStats
{
    public class RunInfoStatsData
    {
        /// <summary>
        /// Both dictionaries start empty so that RegisterStickerActivation can add to them
        /// directly.
        /// </summary>
        public RunInfoStatsData()
        {
            StickerActivations = new Dictionary<string, int>();
            CardPlayStickerActivationTracking = new Dictionary<string, int>();
        }
        
        public int FavGenerated { get; set; }
        public int CandySpent { get; set; }
        public int CardsPlayed { get; set; }
        public int CoinsGained { get; set; }
        public int CoinsSpent { get; set; }
        public Dictionary<string, int> StickerActivations { get; set; }
        public Dictionary<string, int> CardPlayStickerActivationTracking { get; set; }


        /// <summary>
        /// Counts only player stickers that are not IOnStickerResolveResolvable: StickerActivations
        /// grows by quantity and CardPlayStickerActivationTracking grows by one per call. Example:
        /// two calls with quantity 3 give 6 and 2. Opponent activations are only logged.
        /// </summary>
        public void RegisterStickerActivation(StickerEffectResource sticker, int quantity, bool isPlayer)
        {
            if (isPlayer && sticker is not IOnStickerResolveResolvable)
            {
                StickerActivations.TryAdd(sticker.StickerId, 0);
                StickerActivations[sticker.StickerId] += quantity;

                CardPlayStickerActivationTracking.TryAdd(sticker.StickerId, 0);
                CardPlayStickerActivationTracking[sticker.StickerId] += 1;
            }

            string p = isPlayer ? "player" : "opponent";
            GD.Print($"Sticker effect ({p}) activated: '{sticker.StickerId}'x{quantity}");
        }
    }

    /// <summary>
    /// Null after RunInfo.Reset until Initialize runs; the Coins setter and GetFavoriteSticker
    /// depend on it.
    /// </summary>
    public static RunInfoStatsData Data { get; set; }

    // Sticker ids that the breakdown groups into families.
    private enum Stickers { Bug1, Bug2, Bug4, Candy1, Candy2 }

    public static void Initialize()
    {
        Data = new RunInfoStatsData();
    }

    public static int GetCardsInDeck()
    {
        return RunInfo.PlayerCards.Count;
    }

    public static int GetStickersInDeck()
    {
        int c = 0;
        foreach (Card card in RunInfo.PlayerCards)
        {
            c += card.GetStickerCount();
        }

        return c;
    }

    /// <summary>
    /// Counts sections finished as CompletedOrWin whose event type is Combat. Schedule selection
    /// sections and the optional _CombatReward event are skipped by id before the event lookup.
    /// </summary>
    public static int GetCardBattleWinCount()
    {
        int f = 0;

        StringName optionalCombatId = "_CombatReward";
        
        foreach (CoreLoopSectionState sectionState in RunInfo.CoreLoopState.SectionStates)
        {
            if(sectionState.State == CoreLoopSectionState.EState.CompletedOrWin)
            {
                if (sectionState.EventId == EventTypes.ScheduleSelection) continue;
                if (sectionState.EventId == optionalCombatId) continue;
                if(GameDb.EventsRepository.GetEventData(sectionState.EventId).EventTypeId != EventTypes.Combat)
                    continue;

                f++;
            }
        }

        return f;
    }
    
    /// <summary>
    /// Counts Combat sections that were completed or skipped, grouped by opponent name, and returns
    /// the most frequent name. Ties go to the first one MaxBy meets, and with no battles it returns
    /// an empty name.
    /// </summary>
    public static StringName GetFavoriteFriendBattledWith()
    {
        Dictionary<StringName, int> opponents = new();

        StringName optionalCombatId = "_CombatReward";
        
        foreach (CoreLoopSectionState sectionState in RunInfo.CoreLoopState.SectionStates)
        {
            if (sectionState.State is CoreLoopSectionState.EState.CompletedOrWin or CoreLoopSectionState.EState.Skipped)
            {
                if (sectionState.EventId == EventTypes.ScheduleSelection) continue;
                if (sectionState.EventId == optionalCombatId) continue;
                if(GameDb.EventsRepository.GetEventData(sectionState.EventId).EventTypeId != EventTypes.Combat)
                    continue;

                // The section's AdditionalStateInfoObject is parsed as a JSON CombatPoolEntry to
                // recover the OpponentId.
                CombatPoolRepository.CombatPoolEntry poolEntry = JsonSerializer.Deserialize<CombatPoolRepository.CombatPoolEntry>(sectionState.AdditionalStateInfoObject);

                OpponentData opponentData = GameDb.OpponentRepository.GetOpponent(poolEntry.OpponentId);
                opponents.TryAdd(opponentData.Name, 0);
                opponents[opponentData.Name] += 1;
            }
        }

        if (opponents.Count == 0) return string.Empty;

        return opponents.MaxBy(kvp => kvp.Value).Key;
    }
    
    /// <summary>
    /// Counts the event type ids of completed or skipped sections, leaving out combat, crafting,
    /// schedule selection and starter pack choice, and returns the most common remaining type or an
    /// empty name.
    /// </summary>
    public static StringName GetFavoriteEvent()
    {
        Dictionary<StringName, int> events = new();
            
        StringName optionalCombatId = "_CombatReward";
        
        foreach (CoreLoopSectionState sectionState in RunInfo.CoreLoopState.SectionStates)
        {
            if (sectionState.State is CoreLoopSectionState.EState.CompletedOrWin or CoreLoopSectionState.EState.Skipped)
            {
                if (sectionState.EventId == EventTypes.ScheduleSelection) continue;
                if (sectionState.EventId == optionalCombatId) continue;
                var evData = GameDb.EventsRepository.GetEventData(sectionState.EventId);
                if (evData.EventTypeId == EventTypes.Combat ||
                    evData.EventTypeId == EventTypes.ScheduleSelection ||
                    evData.EventTypeId == EventTypes.Craft || 
                    evData.EventTypeId == EventTypes.ChooseStarterPack || 
                    evData.EventTypeId == optionalCombatId
                    ) continue;

                events.TryAdd(evData.EventTypeId, 0);
                events[evData.EventTypeId] += 1;
            }
        }

        if (events.Count == 0) return string.Empty;

        return events.MaxBy(kvp => kvp.Value).Key;
    }

    /// <summary>
    /// Counts player stickers by family id and effect. Example: a Bug2 sticker and a Bug4 sticker
    /// with the same effect both add to the (Bug1, effect) entry, giving 2.
    /// </summary>
    public static Dictionary<(StringName stickerId, Sticker.Effect stickerEffect), int> GetStickerBreakdown()
    {
        Dictionary<(StringName, Sticker.Effect), int> stickerDictionary = new();
        foreach (Card card in RunInfo.PlayerCards)
        {
            foreach (Sticker sticker in card.GetAllStickers())
            {
                StringName sanitizedStickerId = SanitizeStickerId(sticker.StickerId);
                
                (StringName, Sticker.Effect) key = new(sanitizedStickerId, sticker.StickerEffect);
                stickerDictionary.TryAdd(key, 0);
                stickerDictionary[key] += 1;
            }
        }

        return stickerDictionary;
    }
    
    
    /// <summary>
    /// Maps Bug2 and Bug4 to Bug1, and Candy2 and Candy3 to Candy1; other ids pass through
    /// unchanged. Candy3 is written as a literal because the Stickers enum has no member for it.
    /// </summary>
    private static StringName SanitizeStickerId(StringName stickerId)
    {
        StringName bug1 = nameof(Stickers.Bug1);
        StringName bug2A = nameof(Stickers.Bug2);
        StringName bug2 = nameof(Stickers.Bug2);
        StringName bug4 = nameof(Stickers.Bug4);

        StringName candy1 = nameof(Stickers.Candy1);
        StringName candy2 = nameof(Stickers.Candy2);
        StringName candy3 = "Candy3";
        

        if (stickerId == bug2A || stickerId == bug2 || stickerId == bug4)
            return bug1;

        if (stickerId == candy2 || stickerId == candy3)
            return candy1;

        return stickerId;
    }
    
    /// <summary>
    /// Counts event type ids across completed or skipped sections. Unlike GetFavoriteEvent it keeps
    /// Combat and Craft, dropping only schedule selection, the optional combat reward and starter
    /// pack choice.
    /// </summary>
    public static Dictionary<StringName, int> GetEventBreakdown()
    {
        Dictionary<StringName, int> eventDictionary = new();
        
        StringName optionalCombatId = "_CombatReward";
        
        foreach (CoreLoopSectionState sectionState in RunInfo.CoreLoopState.SectionStates)
        {
            if (sectionState.State is CoreLoopSectionState.EState.CompletedOrWin or CoreLoopSectionState.EState.Skipped)
            {
                if (sectionState.EventId == EventTypes.ScheduleSelection) continue;
                if (sectionState.EventId == optionalCombatId) continue;
                var evData = GameDb.EventsRepository.GetEventData(sectionState.EventId);
                if (evData.EventTypeId == EventTypes.ScheduleSelection || 
                    evData.EventTypeId == optionalCombatId || 
                    evData.EventTypeId == EventTypes.ChooseStarterPack)
                    continue;

                eventDictionary.TryAdd(evData.EventTypeId, 0);
                eventDictionary[evData.EventTypeId] += 1;
            }
        }

        return eventDictionary;
    }

    /// <summary>
    /// Keys are card cost values and values are the number of player cards with that cost; for
    /// example, three cards costing 1 and one costing 2 give {1: 3, 2: 1}.
    /// </summary>
    public static Dictionary<int, int> GetCardCostBreakdown()
    {
        Dictionary<int, int> cardCostDictionary = new();
        
        foreach (Card card in RunInfo.PlayerCards)
        {
            cardCostDictionary.TryAdd(card.CardCost.Cost, 0);
            cardCostDictionary[card.CardCost.Cost] += 1;
        }

        return cardCostDictionary;
    }
    
    /// <summary>
    /// Repeated ids in SelectedItemIds are counted, so an item chosen twice maps to 2.
    /// </summary>
    public static Dictionary<StringName, int> GetToysBreakdown()
    {
        Dictionary<StringName, int> toysDictionary = new();
        
        foreach (string id in RunInfo.SelectedItemIds)
        {
            toysDictionary.TryAdd(id, 0);
            toysDictionary[id] += 1;
        }

        return toysDictionary;
    }

    /// <summary>
    /// Returns the sticker id with the most recorded activations, or an empty name when there are
    /// none. Data is read without a null check, so Initialize must have run first.
    /// </summary>
    public static StringName GetFavoriteSticker()
    {
        if (!Data.StickerActivations.Any()) return string.Empty;
            
        return Data.StickerActivations.MaxBy(kvp => kvp.Value).Key;
    }

}
