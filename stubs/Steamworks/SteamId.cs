// Stand-in for the Steam client library: only the members the game calls.
namespace Steamworks
{
    public readonly struct SteamId
    {
        public SteamId(uint accountId)
        {
            AccountId = accountId;
        }

        public uint AccountId { get; }
    }
}
