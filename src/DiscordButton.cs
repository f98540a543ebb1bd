using Godot;

/// <summary>
/// Button for the discord link to our server
/// </summary>
public partial class DiscordButton : UIButton {
    public static string DiscordURL = "https://discord.gg/ExampleInvite";
    public override void _Ready() {        
        // The lambda reads DiscordURL at click time, so later changes apply.
        Pressed += ()=>OS.ShellOpen(DiscordURL);
    }
}
