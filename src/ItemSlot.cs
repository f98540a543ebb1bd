/*
 * Holds one item icon made from an id, stretched to fill the slot and exposed through Item.
 */
using Godot;
public partial class ItemSlot : Control
{
    public Item Item { get; private set; }
    public void Initialize(string itemId)
    {
        var item = GameDb.ItemsRepository.CreateIcon(itemId);
        Item = item;
        AddChild(item);
        item.SetAnchorsPreset(LayoutPreset.FullRect);
        item.Visible = true;
    }
}
