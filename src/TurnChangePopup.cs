using Godot;
using System;
using System.Collections;

/*
Call the Appear method to show the turn change popup.
The width and height of the root control should be suficient to contain the animations.
The animations are:
TurnChange_Player_Animation
TurnChange_Opponent_Animation
*/
public partial class TurnChangePopup : Control
{
    // Exportet fields
    [Export] public Control PortraitContainer;
    [Export] public AnimationPlayer AnimPlayer;
    [Export] private OutLineLabel UpperText;
    [Export] private OutLineLabel LowerText;
    [Export] private OutLineLabel RoundText;
    [Export] private string _localisationKey;

    // Fields
    public bool IsPlayer;

    
    // localisationKey should be in form "ANNOUNCE_KEY[p]ANNOUNCE_KEY2". It will be split in two lines
    private void SetText(int roundNumber)
    {
        // The translated string drops every "[/p]" and splits on "[p]", discarding empty pieces,
        // so "A[p]B[/p]" gives two lines "A" and "B".
        string[] tutorialTextColumns = Utu.Tr(_localisationKey).Replace("[/p]", "").Split("[p]", StringSplitOptions.RemoveEmptyEntries);
    
        if (tutorialTextColumns.Length == 0)
        {
            UpperText.Text = "";
            LowerText.Text = "";
        }
        else if (tutorialTextColumns.Length == 1)
        {
            // A single piece goes to the lower line and the upper line is left empty.
            UpperText.Text = "";
            LowerText.Text = tutorialTextColumns[0];
        }
        else
        {
            UpperText.Text = tutorialTextColumns[0];
            // Every piece after the first is joined into the lower line with no separator, so
            // "A[p]B[p]C" shows "BC".
            LowerText.Text = string.Join("", tutorialTextColumns[1..^0]);
        }

        // The round line is optional; without a RoundText the popup shows only the two text lines.
        if (RoundText != null)
        {
            RoundText.Text = Utu.Tr("GAME_ROUNDNUMBER", roundNumber);
        }
    }
    
    public IEnumerator Appear(int roundNumber)
    {
        Visible = true;
        SetText(roundNumber);
        // Stopping first makes Play restart the animation even if it is still running from an
        // earlier call.
        AnimPlayer.Stop();
        AnimPlayer.Play(IsPlayer 
            ? "TurnChange_Player_Animation" 
            : "TurnChange_Opponent_Animation"
        );
        // The caller must keep stepping this enumerator, one step per yield, until the animation
        // ends; only then is the popup hidden.
        while (AnimPlayer.IsPlaying())
        {
            yield return null;    
        }
        Visible = false;

    }

}
