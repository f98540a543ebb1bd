/*
 * Connects the Steam client when the node is constructed, runs the client's callbacks each frame
 * while it is valid, and shuts the client down when the node leaves the tree. The static account
 * lookup returns an empty string whenever the client is not valid.
 */
using Godot;
using System;
using Steamworks;

public partial class SteamManager : Node2D
{
    public static uint AppId = 0;
    private uint _appId => AppId;

    public SteamManager()
    {
        AppId = _appId;
        try
        {
            SteamClient.Init(AppId, false);
            if (!SteamClient.IsValid)
            {
                throw new System.InvalidOperationException("Steam client not valid!");
            }
            GD.Print("Steam is connected with user: " + SteamClient.Name);
        }
        catch (Exception e) 
        {
            GD.Print("Error Connecting To Steam: " + e.Message);
            // The error is logged and then rethrown, so a failed connection makes the node's
            // construction fail.
            throw;
        }
    }

    public override void _Process(double delta)
    {
        if(SteamClient.IsValid)
        {
            SteamClient.RunCallbacks();
        }
    }

    public static string GetSteamAccountId()
    {
        if (!SteamClient.IsValid)
        {
            return string.Empty;
        }

        return SteamClient.SteamId.AccountId.ToString();
    }

    public override void _ExitTree()
    {
        SteamClient.Shutdown();
    }
}
