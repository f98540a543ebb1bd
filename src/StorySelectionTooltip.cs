using Godot;

/// <summary>
/// Tooltip of a story choice that shows the card the choice concerns (for example the card a
/// StorySelection_LoseCard takes away). Hidden until its choice is hovered.
/// </summary>
public partial class StorySelectionTooltip : Control
{
    [Export] public Control CardContainer { get; set; }

    public override void _Ready()
    {
        Visible = false;
    }

    /// <summary>
    /// Shows a copy, so the deck's own card node stays where it is (and hidden between events).
    /// </summary>
    public void SetCard(Card card)
    {
        foreach (var child in CardContainer.GetChildren())
        {
            CardContainer.RemoveChild(child);
            child.QueueFree();
        }

        var cardCopy = CardFactory.CreateCopy(card);
        CardContainer.AddChild(cardCopy);
        cardCopy.Visible = true;
        cardCopy.Position = Vector2.Zero;
    }
}
