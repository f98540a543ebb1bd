/*
 * Shows a popup message through the static Instance: it writes the text, restarts the animation,
 * plays the Error sound and hides itself once the animation finishes.
 */
using Godot;

[Tool]
public partial class MessageCard : Control
{
    public static MessageCard Instance { get; private set; }
    [Export] public OutlineRichTextLabel Label;
    [Export] public AnimationPlayer AnimationPlayer;

    public override void _Ready()
    {
        // In the editor Instance stays unset, so only the running game claims it.
        if (Engine.IsEditorHint())
            return;
        
        Instance = this;
    }

    public void ShowMessage(string Message)
    {
        void HideThis(StringName animationName)
        {
            Visible = false;
        }

        // Stopping first restarts the animation when a new message arrives mid-play.
        AnimationPlayer.Stop();
        Visible = true;
        Label.Text = Message;
        AnimationPlayer.Play();
        if (!AnimationPlayer.IsConnected(AnimationPlayer.SignalName.AnimationFinished, Callable.From<StringName>(HideThis)))
            AnimationPlayer.Connect(AnimationPlayer.SignalName.AnimationFinished, Callable.From<StringName>(HideThis));
        MusicManager.PlaySound("Error");
    }
}
