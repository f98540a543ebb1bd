/*
 * Fills the exported Container with one icon per item id from the game database once the node is
 * ready.
 */
using Godot;

public partial class ItemsPreview : Control
{
    [Export]
    public Control Container;
    public override void _Ready()
    {
        // Runs before the loop below reads from GameDb.ItemsRepository.
        GameDb.Initialize();
        var items = GameDb.ItemsRepository.GetAllItemIds();
        foreach (var item in items)
        {
            Item t = GameDb.ItemsRepository.CreateIcon(item);
            Container.AddChild(t);
        }
    }
}
