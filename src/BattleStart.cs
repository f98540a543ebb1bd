using Godot;
using System;
using System.Collections;

public partial class BattleStart : Control
{
   [Export] public Control PortraitContainerPlayer;
   [Export] public Control PortraitContainerOpponent;
   [Export] public AnimationPlayer AnimPlayer;

   [Export] private OutLineLabel UpperText;
   [Export] private OutLineLabel LowerText;

   [Export] private float _startWaitTime = 1f;
   [Export] private String _localisationKey;

   public void SetText()
   {
      // "[/p]" is dropped and the text split on "[p]"; empty pieces are discarded. "A[p]B[p]C"
      // gives upper "A" and lower "BC".
      var split = Utu.Tr(_localisationKey).Replace("[/p]", "").Split("[p]", StringSplitOptions.RemoveEmptyEntries);

      if (split.Length == 0)
      {
         UpperText.Text = "";
         LowerText.Text = "";
         return;
      }

      // A single piece goes to the lower line, leaving the upper line blank.
      if (split.Length == 1)
      {
         UpperText.Text = "";
         LowerText.Text = split[0];
         return;
      }

      UpperText.Text = split[0];
      LowerText.Text = String.Concat(split[1..]);
   }
   
   
   public IEnumerator Appear()
   {
      yield return new WaitForSeconds(_startWaitTime, true);
      
      
      Visible = true;
      
      SetText();
      // Stop first so a repeat call restarts the intro from the beginning.
      AnimPlayer.Stop();
      AnimPlayer.Play("BattleStart_Animation");

      while (AnimPlayer.IsPlaying()) yield return null;
      
      Visible = false;
   }
}
