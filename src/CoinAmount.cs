/*
 * Shows a coin count on two labels, a main one and its shadow, keeping their texts matched at
 * ready and on every change of Coins.
 */
using Godot;

[Tool]
public partial class CoinAmount : Control
{

	[Export]
	public Label Label;

	[Export]
	public Label Shadow;
	
	private int _coins;
	public override void _Ready()
	{
        // In case we're scripted for tool code
        if (Engine.IsEditorHint())
        {
            return;
        }

        Label.Text = _coins.ToString();
		Shadow.Text = _coins.ToString();
	}
	
	public int Coins
	{
		get => _coins;
		set
		{
			// An unchanged value returns early, so neither label is rewritten.
			if (_coins == value)
			{
				return;
			}

			_coins = value;
			
			Label.Text = _coins.ToString();
			Shadow.Text = _coins.ToString();
		}
	}
}
