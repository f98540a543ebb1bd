// Stand-in for the Steam client library: only the members the game calls. There is no overlay
// here, so opening one only reports that it is not available.
using System;

namespace Steamworks
{
    public static class SteamFriends
    {
        public static void OpenStoreOverlay(AppId appId)
        {
            Console.WriteLine("Steam stand-in: no overlay to show the store page of app " + appId);
        }
    }
}
