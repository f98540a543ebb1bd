// Stand-in for the Steam client library: only the members the game calls.
namespace Steamworks
{
    public readonly struct SteamAchievement
    {
        public SteamAchievement(string identifier, bool state)
        {
            Identifier = identifier;
            State = state;
        }

        public string Identifier { get; }

        /// <summary>
        /// True when the achievement is unlocked.
        /// </summary>
        public bool State { get; }
    }
}
