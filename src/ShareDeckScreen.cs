/*
 * Places the given cards on a grid inside Area and removes the screen when the main menu is
 * entered. The row count comes from how many CardOffsets.Y steps fit in Bounds' height, and the
 * column count from dividing the cards across those rows. Cards fill a row left to right before
 * moving to the next row.
 */
using Godot;
using System.Collections.Generic;
using System.Linq;

public partial class ShareDeckScreen : Control
{
    #region Exports

    [Export]
    public BackButton BackButton;

    [Export]
    public Control Bounds;

    [Export]
    public Control Area;

    [Export]
    public Vector2I CardOffsets;

    [Export]
    public float CardScale;

    #endregion

    public void Initialize(IEnumerable<Card> cards)
    {
        Card[] cardArray = cards.ToArray();

        (int rows, int columns, float extent) = GetRowAndColumnCount(cardArray.Length);

        for (int i = 0; i < cardArray.Length; i++)
        {
            Card card = cardArray[i];

            int column = i % columns;
            int row = Mathf.FloorToInt((i * 1.0f) / columns);

            // AddChild would fail on a node that already has a parent, so parented cards are moved
            // with Reparent instead.
            if (card.GetParent() != null)
            {
                card.Reparent(Area);
            }
            else
            {
                Area.AddChild(card);
            }

            // Horizontal spacing is capped at extent, so with many columns the cards overlap to
            // stay within Area's width.
            card.GlobalPosition = Bounds.GlobalPosition + new Vector2(Mathf.Min(extent, CardOffsets.X) * column, CardOffsets.Y * row);

            card.SetInputEnabled(true);
            card.SetInputAreaMode(Card.InputAreaMode.WholeCard);
            card.SetEditMode(false);

            card.Scale = Vector2.One * CardScale;
        }
    }

    private (int rows, int columns, float extent) GetRowAndColumnCount(int cardCount)
    {
        int rows = Mathf.FloorToInt(Bounds.Size.Y / CardOffsets.Y);
        // With a Bounds height of 500 and CardOffsets.Y of 200, rows is 2; 5 cards give 3 columns,
        // and an Area width of 600 gives an extent of 200.
        int columns = Mathf.CeilToInt((cardCount * 1f) / rows);

        float extent = Area.Size.X / columns;

        return (rows, columns, extent);
    }

    public override void _Notification(int what)
    {
        if (what == UtuNotifications.EnteringMainMenu)
        {
            // The call is deferred so the node is removed only after the notification has finished
            // dispatching.
            CallDeferred(MethodName.DeleteThis);
        }
    }

    private void DeleteThis()
    {
        var parent = GetParent();
        if (parent == null) return;

        parent.RemoveChild(this);
        QueueFree();
    }
}
