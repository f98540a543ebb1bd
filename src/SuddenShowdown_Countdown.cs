/*
 * Plays a countdown animation whose text comes from a localisation key, with an optional round
 * label. Appear is a coroutine that shows the control and fills the text. It then restarts the
 * animation, yields each frame until it stops, and hides the control.
 */
using System.Collections;
using Godot;

public partial class SuddenShowdown_Countdown : Control
{
    [Export] public AnimationPlayer AnimPlayer;
    [Export] private OutLineLabel UpperText;
    [Export] private OutLineLabel LowerText;
    [Export] private OutLineLabel RoundText;
    [Export] private string _localisationKey;

    private void SetText(int roundNumber)
    {
        string countDownText = Utu.Tr(_localisationKey);

        // "[p]A[/p][p]B[/p][p]C[/p]" becomes ["A","B","C"], so the upper text is "A" and the lower
        // text is "BC".
        string[] parts = countDownText.Replace("[/p]", "").Split("[p]", System.StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
        {
            UpperText.Text = "";
            LowerText.Text = "";
        }
        else if (parts.Length == 1)
        {
            UpperText.Text = "";
            LowerText.Text = parts[0];
        }
        else
        {
            UpperText.Text = parts[0];
            LowerText.Text = string.Concat(parts[1..]);
        }

        if (RoundText != null)
        {
            RoundText.Text = roundNumber > 1 ? Utu.Tr("GAME_SUDDENSHOWDOWN_COUNTDOWN_PLURAL", roundNumber) : Utu.Tr("GAME_SUDDENSHOWDOWN_COUNTDOWN_SINGLE", roundNumber);
        }
    }

    public IEnumerator Appear(int roundNumber)
    {
        Visible = true;

        SetText(roundNumber);
        // Stopping first makes a countdown that is still running start again from the beginning.
        AnimPlayer.Stop();
        AnimPlayer.Play("SuddenShowDown_Countdown_Animation");
        while (AnimPlayer.IsPlaying())
        {
            yield return null;
        }
        Visible = false;
    }

}
