// Stand-in for the Steam client library: only the members the game calls. It signs in this
// machine's user, keeps everything in memory and uses no network.
using System;
using System.Collections.Generic;
using System.Text;

namespace Steamworks
{
    public static class SteamClient
    {
        private static readonly Queue<Action> _pendingCallbacks = new Queue<Action>();

        public static bool IsValid { get; private set; }
        public static string Name { get; private set; }
        public static SteamId SteamId { get; private set; }

        /// <summary>
        /// Signs in the user logged on to this machine. asyncCallbacks is accepted as callers pass
        /// it; callbacks are always delivered by RunCallbacks.
        /// </summary>
        public static void Init(uint appId, bool asyncCallbacks)
        {
            Name = Environment.UserName;
            SteamId = new SteamId(AccountIdOf(Name));
            IsValid = true;
        }

        /// <summary>
        /// Delivers the callbacks queued since the last call, in the order they were raised.
        /// </summary>
        public static void RunCallbacks()
        {
            while (_pendingCallbacks.Count > 0)
            {
                _pendingCallbacks.Dequeue()();
            }
        }

        public static void Shutdown()
        {
            IsValid = false;
            _pendingCallbacks.Clear();
        }

        internal static void QueueCallback(Action callback)
        {
            _pendingCallbacks.Enqueue(callback);
        }

        // FNV-1a over the user name, so the same user gets the same account id on every run.
        private static uint AccountIdOf(string userName)
        {
            uint hash = 2166136261;
            foreach (var b in Encoding.UTF8.GetBytes(userName))
            {
                hash = (hash ^ b) * 16777619;
            }
            return hash;
        }
    }
}
