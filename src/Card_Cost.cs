/*
 * Shows a card's cost as a row of candy controls inside Container, one per cost point, reusing the
 * existing children when their count already matches and otherwise rebuilding them from
 * CandyScene.
 */
using Godot;

[Tool]
public partial class Card_Cost : Control
{
    [Export]
    public Control Container;
    [Export]
    public PackedScene CandyScene;
    
    public int Cost { get; private set; }

    public void Initialize(int cost)
    {
        Cost = cost;

        int childCount = Container.GetChildCount();

        // Example: cost 3 with 3 children only makes them visible; cost 3 with 2 children removes
        // both and adds 3 new ones.
        if (childCount == cost) //if its correct, make sure the children are visible
        {
            for (int i = 0; i < childCount; i++)
            {
                Container.GetChild<Control>(i).Visible = true;
            }
            return;
        }

        // Walks backwards so removing a child never shifts the indices still to be visited.
        for (int i = childCount - 1; i >= 0; i--) //remove old children
        {
            var child = Container.GetChild(i);
            Container.RemoveChild(child);
        }

        var candyScene = CandyScene;

        for (int i = 0; i < cost; i++) //creat the new children
        {
            var newChild = candyScene.Instantiate<Control>();
            Container.AddChild(newChild);
            newChild.Visible = true;
        }
    }
}
