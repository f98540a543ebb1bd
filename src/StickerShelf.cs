/*
 * A shelf control that pairs each sticker child with the price sticker at the same index. It can
 * hide all of them, or match each price to its sticker.
 */
using Godot;
using System.Linq;

[Tool]
public partial class StickerShelf : Control
{
  [Export] public int ShelfSize;

  [Export] public Control StickerContainer;
  [Export] public Control PriceContainer;
  bool _initialized = false;

  public void ClearStickersAndPrices()
  {
    foreach (Node priceChild in PriceContainer.GetChildren().ToArray())
    {
      if (priceChild is Control customControl)
      customControl.Visible = false;
    }
    
    var stickerChildren = StickerContainer.GetChildren().ToArray();
    foreach (Node stickerChild in stickerChildren)
    {
      if (stickerChild is Control customControl)
      customControl.Visible = false;
      
      // The child is detached at once, so it leaves the child list before QueueFree frees it
      // later.
      StickerContainer.RemoveChild(stickerChild);
      stickerChild.QueueFree();
    }
  }

  public void InitializeStickers()
  {
    // Deferred to idle time, so stickers added earlier in the same frame are counted.
    CallDeferred(MethodName.DeferredInitializeStickers);
  }

  void DeferredInitializeStickers()
  {
    Node[] priceChildren = PriceContainer.GetChildren().ToArray();
    Node[] stickerChildren = StickerContainer.GetChildren().ToArray();


    for (int i = priceChildren.Length - 1; i >= 0; i--)
    {
      var priceNode = (PriceSticker)priceChildren[i];
      
      // Price slots beyond the sticker count are hidden. With 5 price slots and 3 stickers, slots
      // 3 and 4 are hidden. The casts throw if a child is not of the expected type.
      if (i >= stickerChildren.Length)
      {
        priceNode.Visible = false;
        continue;
      }

      var stickerNode = (Sticker)stickerChildren[i];
      priceNode.Initialize(stickerNode.Resource);
      priceNode.Visible = true;
    }
  }
}
