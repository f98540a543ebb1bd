/*
 * Sets up the custom combat form: Initialize fills the opponent list from the repository, writes
 * default values into the text fields, and binds the speed slider so each change updates its label
 * and the global game speed.
 */
using Godot;
using System.Globalization;

public partial class CustomCombatView : Control
{
	[Export]
	public Button PlayButton;
	[Export]
	public OptionButton Opponent;
	[Export]
	public LineEdit FavToLose;
	[Export]
	public LineEdit FavToWin;
	[Export]
	public LineEdit CandyAtStartPlayer;
	[Export]
	public LineEdit CandyAtStartOpponent;
	[Export]
	public HSlider GameSpeed;
	[Export]
	public Label GameSpeedText;
	[Export]
	public LineEdit PlayerGainCandyEachTurn;
	[Export]
	public LineEdit OpponentGainCandyEachTurn;
	
	public void Initialize()
	{
		Opponent.Clear();
		foreach(var opponentID in GameDb.OpponentRepository.OpponentIds)
		{
			// The second argument is the item id. Passing in -1 uses the item's index.
			Opponent.AddItem(opponentID, -1);
		}
		
		GameSpeed.Value = 3;
		GameSpeed.ValueChanged += UpdateGameSpeed;
		// Called once directly so the label and GameSettings match the starting value of 3 before
		// any slider change.
		UpdateGameSpeed(GameSpeed.Value);
		
		FavToLose.Text = "10";
		FavToWin.Text = "10";
		CandyAtStartPlayer.Text = "1";
		CandyAtStartOpponent.Text = "1";
		PlayerGainCandyEachTurn.Text = "1";
		OpponentGainCandyEachTurn.Text = "1";
		
	}
	
	private void UpdateGameSpeed(double value)
	{
		// One decimal in invariant culture, so 3 shows as "3.0" whatever the locale.
		GameSpeedText.Text = GameSpeed.Value.ToString("N1", System.Globalization.CultureInfo.InvariantCulture);
		GameSettings.Instance.GameSpeed = (float)value;
	}
}
