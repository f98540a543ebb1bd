/*
 * Opens the store page when pressed, through the Steam overlay or otherwise the default browser.
 */
using Godot;
using Steamworks;

public partial class WishlistButton : UIButton
{
	public override void _Ready()
	{
		Pressed += SendToSteamPage;
	}

	public static string WishlistURL = "https://store.steampowered.com/app/3617620/My_Card_Is_Better_Than_Your_Card/";

	public void SendToSteamPage()
	{
		// The overlay needs an initialised Steam client, hence the browser fallback.
		if (SteamClient.IsValid)
		{
			SteamFriends.OpenStoreOverlay((AppId)SteamManager.AppId);
		}
		else
		{
			OS.ShellOpen(WishlistURL);
		}
	}
}
