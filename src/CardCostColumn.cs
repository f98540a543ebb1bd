/*
 * Shows a cost and card count, with a bar whose height follows a 0-1 fraction.
 */
using Godot;

public partial class CardCostColumn: Control
{
    [Export]
    public Control SizeControl;

    [Export]
    public Label CardCount;

    [Export]
    public Label Cost;
    
    [Export]
    public int MaxSizeY = 110;

    public void Initialize(int cost, int cardCount, float size01)
    {
        Cost.Text = cost.ToString();
        CardCount.Text = cardCount.ToString();
        
        size01 = Mathf.Clamp(size01, 0, 1);
        // Keeps the width; size01 0.5 with MaxSizeY 110 gives minimum height 55.
        SizeControl.CustomMinimumSize = new Vector2(SizeControl.CustomMinimumSize.X, size01 * MaxSizeY);
    }
}
