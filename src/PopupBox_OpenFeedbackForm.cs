/*
 * Shows a feedback popup that animates in on ready. Either button animates it out, raises Closed
 * and frees it. Accept first opens the form URL in the system browser, with the current
 * translation locale added as a lang query parameter.
 */
using Godot;
using System;
using System.Collections;

public partial class PopupBox_OpenFeedbackForm : Control
{
    /// <summary>
    /// Raised after the disappear animation ends, just before QueueFree.
    /// </summary>
    public Action Closed;

    [Export]
    public Button Accept;

    [Export]
    public Button Decline;

    [Export]
    public AnimationPlayer AnimationPlayer;

    [Export]
    private string _feedbackURL = "https://forms.office.com/e/FEEDBACK_FORM_ID";

    public override void _Ready()
    {
        this.Accept.Pressed += OnAccept;
        this.Decline.Pressed += OnDecline;
        this.AnimationPlayer.Play("TextBox_Appear_Animation");
    }

    private void OnAccept()
    {
        var locale = Utu.TranslationLocaleToFormsLocale(TranslationServer.Singleton.GetLocale());
        OS.ShellOpen(_feedbackURL + "?lang=" + locale);

        CoroutineRunner.Run(Disappear());
    }

    private void OnDecline()
    {
        CoroutineRunner.Run(Disappear());
    }

    public IEnumerator Disappear()
    {
        this.AnimationPlayer.Play("TextBox_Disappear_Animation");
        while (AnimationPlayer.IsPlaying())
            yield return null;
        Closed?.Invoke();
        this.QueueFree();
    }
}
