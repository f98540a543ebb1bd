// Stand-in for the Steam client library: only the members the game calls. Stats and achievement
// states live in memory for this run. Achievement "X" belongs to the stat "STAT_X", as the game
// pairs them, and unlocks once that stat has been added to.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public static class SteamUserStats
    {
        private const string StatPrefix = "STAT_";

        private static readonly Dictionary<string, int> _stats = new Dictionary<string, int>();
        private static readonly Dictionary<string, bool> _achievements = new Dictionary<string, bool>();

        /// <summary>
        /// Raised from SteamClient.RunCallbacks with the achievement, its progress and the progress
        /// it needs.
        /// </summary>
        public static event Action<SteamAchievement, int, int> OnAchievementProgress;

        /// <summary>
        /// A snapshot of every achievement whose stat has been added to since start.
        /// </summary>
        public static IEnumerable<SteamAchievement> Achievements =>
            _achievements.Select(a => new SteamAchievement(a.Key, a.Value)).ToArray();

        public static bool AddStat(string name, int amount)
        {
            if (!SteamClient.IsValid)
            {
                return false;
            }

            _stats.TryGetValue(name, out var value);
            _stats[name] = value + amount;

            if (name.StartsWith(StatPrefix) && _stats[name] >= 1)
            {
                var identifier = name.Substring(StatPrefix.Length);
                _achievements.TryGetValue(identifier, out var wasUnlocked);
                if (!wasUnlocked)
                {
                    _achievements[identifier] = true;
                    var achievement = new SteamAchievement(identifier, true);
                    SteamClient.QueueCallback(() => OnAchievementProgress?.Invoke(achievement, 1, 1));
                }
            }

            return true;
        }

        /// <summary>
        /// Stats are kept in memory only, so there is nothing to send; succeeds while signed in.
        /// </summary>
        public static bool StoreStats()
        {
            return SteamClient.IsValid;
        }

        public static bool ResetAll(bool includeAchievements)
        {
            if (!SteamClient.IsValid)
            {
                return false;
            }

            _stats.Clear();
            if (includeAchievements)
            {
                foreach (var identifier in _achievements.Keys.ToList())
                {
                    _achievements[identifier] = false;
                }
            }

            return true;
        }
    }
}
